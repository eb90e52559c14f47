using System;


namespace Brevity
{
    static class ArrayExtensions
        {

        /// <summary>
        /// Returns a new array one shorter without the first element equal to entry, matched by
        /// Array.IndexOf. If entry is absent the same array instance comes back, and removing the
        /// only element gives null rather than an empty array.
        /// </summary>
        public static T[] Remove<T>(this T[] array, T entry)
            {
            T[] newArray;
            int indx;


        indx=Array.IndexOf(array,entry);
        if(indx==-1) return array;
        if(array.Length==1) return null;

        // array = [a, b, c, d, e, f, g]  indx=3

        newArray = new T[array.Length-1];

        //copy over start
        if(indx>0) Array.Copy(array,0,newArray,0,indx);

        //copy over end
        if(indx<array.Length-1)  Array.Copy(array,indx+1,newArray,indx,array.Length-indx-1);

        return newArray;
        }

        /// <summary>
        /// Copies everything except the element at index into a new array one shorter. The index is
        /// not range-checked here, and an empty array makes the new length negative.
        /// </summary>
        public static T[] RemoveAt<T>(this T[] array, int index)
            {
            T[] newArray;

        newArray = new T[array.Length-1];

        //copy over start
        if(index>0) Array.Copy(array,0,newArray,0,index);

        //copy over end
        if(index<array.Length-1)  {
          Array.Copy(array,index+1,newArray,index,array.Length-index-1);
          }

        return newArray;
        }


        }

}
