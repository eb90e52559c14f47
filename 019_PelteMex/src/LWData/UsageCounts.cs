/*
 * Counts how often each object on each page is used, keyed as "pageId::objectId", and keeps the
 * counts in a tab-separated text file. Open records the file name and merges any existing file
 * into the in-memory table. Increment changes only the table, and nothing reaches disk until Flush
 * or Close rewrites the whole file. Without Open, Flush writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelteMex.LWData
{
    public class UsageCounts
    {
        private Dictionary<string, int> _usage;

        private string _filename;

        public string Filename
        {
            get
            {
                return _filename;
            }
        }

        public UsageCounts()
        {
            _usage = new Dictionary<string, int>();
            _filename = null;
        }

        public void Open(string fname)
        {
            _filename = fname;
            if (File.Exists(fname))
            {
                Load(fname);
            }
        }

        private void Load(string fname)
        {
            StreamReader streamReader = null;
            try
            {
                // The reader detects the encoding from a byte order mark, so files saved in other
                // Unicode encodings still load.
                streamReader = new StreamReader(fname, true);
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    string[] fields = line.Split('\t');
                    // Skips lines without exactly one tab, lines with an empty key, and keys
                    // already present. The first occurrence wins, and counts added before Open win
                    // over the file.
                    if (fields.Length != 2 || fields[0].Length <= 0 || _usage.ContainsKey(fields[0]))
                    {
                        continue;
                    }
                    int count = ParseCount(fields[1]);
                    // Zero, negative or unparseable counts are dropped, since ParseCount returns
                    // -1 for the last.
                    if (count > 0)
                    {
                        _usage.Add(fields[0], count);
                    }
                }
            }
            catch (IOException)
            {
                // A read failure discards every count, including those gathered before Open.
                _usage.Clear();
            }
            finally
            {
                streamReader?.Close();
            }
        }

        private int ParseCount(string p)
        {
            try
            {
                return int.Parse(p);
            }
            catch (FormatException)
            {
                return -1;
            }
            catch (OverflowException)
            {
                return -1;
            }
        }

        public void Close()
        {
            Flush();
            // The table is discarded after writing, so the object cannot be used after Close.
            _usage = null;
        }

        public void Flush()
        {
            if (_filename == null)
            {
                return;
            }
            StreamWriter streamWriter = null;
            try
            {
                // Truncates the file and rewrites it in ASCII, so non-ASCII characters in object
                // ids are not kept as written.
                streamWriter = new StreamWriter(_filename, append: false, Encoding.ASCII);
                if (streamWriter == null)
                {
                    return;
                }
                foreach (KeyValuePair<string, int> item in _usage)
                {
                    if (item.Key != null)
                    {
                        streamWriter.WriteLine(item.Key + "\t" + item.Value.ToString());
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                streamWriter?.Close();
            }
        }

        public void Increment(int pageId, string objectId)
        {
            string text = MakeId(pageId, objectId);
            int value;
            // Example: calling Increment(3, "btn") twice stores "3::btn" with 1, then 2.
            if (_usage.TryGetValue(text, out value))
            {
                value++;
                _usage.Remove(text);
            }
            else
            {
                value = 1;
            }
            _usage.Add(text, value);
        }

        private string MakeId(int pageId, string objectId)
        {
            return pageId.ToString() + "::" + objectId;
        }
    }
}
