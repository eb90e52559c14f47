using System;
using System.Collections.Generic;
using System.IO;

namespace PelteMex.TitanConverter
{
    /// <summary>
    /// A Titan macro encapsulates one or more button actions
    /// </summary>
    public class TitanMacro
    {
        /// <summary>
        /// The array of actions for this macro
        /// </summary>
        public List<TitanAction> ActionList { get; set; }

        /// <summary>
        /// Control flags
        /// </summary>
        public int Flags { get; set; }

        /// <summary>
        /// Macro name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// the number of actions
        /// </summary>
        public int ActionCount
        {
            get
            {
                if (ActionList != null)
                {
                    return ActionList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TitanMacro()
        {
            ActionList = new List<TitanAction>();
            Flags = 0;
            Name = "";
        }

        /// <summary>
        /// read TitanMacro from disk
        /// </summary>
        public void Read(BinaryReader br, Int16 version)
        {
            // Unlike the button name, the macro name is read for every version; only the flags
            // field depends on version 119.
            Name = TitanHelper.ReadPointerString(br);

            if (version >= 119)
            {
                Flags = br.ReadInt32();
            }

            //get the action count
            Int16 actionCount = br.ReadInt16();

            //read macro actions
            ActionList = new List<TitanAction>(actionCount);

            for (Int16 actionIndex = 0; actionIndex < actionCount; actionIndex++)
            {
                TitanAction action = new TitanAction();
                action.Read(br, version);
                ActionList.Add(action);
            }
        }

        /// <summary>
        /// write TitanMacro to disk
        /// </summary>
        public void Write(BinaryWriter bw, Int16 version)
        {
            TitanHelper.WritePointerString(bw, Name);

            if (version >= 119)
            {
                bw.Write(Flags);
            }

            //write the number of actions
            bw.Write((Int16)ActionCount);

            if (ActionCount > 0)
            {
                //write each action
                foreach (TitanAction action in ActionList)
                {
                    action.Write(bw, version);
                }
            }
        }

        /// <summary>
        /// validate this macro in preparation for saving
        /// </summary>
        public bool Validate(Int16 version, bool skipWarnings)
        {
            bool result = true;

            // Macro flags that an older version cannot hold fail at once, whatever skipWarnings
            // is, and no actions are checked.
            if (version < 119)
            {
                if (Flags != 0)
                {
                    TitanBoard.AddWarning("No support for macro flags");
                    return false;
                }
            }

            if (ActionCount > 0)
            {
                foreach (TitanAction action in ActionList)
                {
                    // Macro actions have no owning button, so null is passed in its place.
                    result &= action.Validate(null, version, skipWarnings);

                    if (!result & skipWarnings)
                    {
                        return false;
                    }
                }
            }

            return result;
        }
    }
}
