/*
 * Hashtable keyed by int event id with string texts. It adds a binary format: an int count, then
 * that many pairs of id and length-prefixed string. Load replaces the whole content and leaves the
 * table empty if reading fails.
 */
namespace DRAVEVIO.Robotics.Dcl
{
    internal class EventTextTable : System.Collections.Hashtable
    {
        public EventTextTable()
        {
            DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
        }

        public void Save(System.IO.BinaryWriter bw)
        {
            bw.Write(Count);
            string text;
            // Every key must be an int for this cast; the Add and Load here only store int keys.
            // Pairs are written in hash order, and Load does not depend on that order.
            foreach (int i in this.Keys)
            {
                text = this[i];
                bw.Write(i);
                bw.Write(text);
            }
        }

        public bool Load(System.IO.BinaryReader br)
        {
            Clear();
            try
            {
                int i = br.ReadInt32();
                // A count of zero or less reads no pairs and leaves the table empty.
                while (i > 0)
                {
                    i--;
                    int id = br.ReadInt32();
                    string text = br.ReadString();
                    base.Add(id, text);
                }
            }
            catch (System.IO.IOException)
            {
                // A truncated stream ends in EndOfStreamException, which is an IOException, so any
                // pairs already read are discarded.
                Clear();
                return false;
            }
            return true;
        }

        public void Add(int key, string value)
        {
            // A null text is skipped with a console note, so no entry exists for that key.
            if (value == null)
            {
                DclConsole.WriteLine("[Dcl.EventLog] EventTextTable.Add value null for key: '{0}'", key);
                return;
            }

            try
            {
                base.Add(key, value);
            }
            catch (System.ArgumentException aE)
            {
                // Duplicate keys are passed back up so that EventText.AddText can report them.
                throw aE;
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Add", e);
            }
        }

        public string this[int key]
        {
            get { return (string)(base[key]); }
        }
        public string Get(int key)
        {
            return (string)(base[key]);
        }

        public void Show()
        {
            try
            {
                DclConsole.WriteLine("Show EventTextTable");
                foreach (System.Collections.DictionaryEntry entry in this)
                {
                    DclConsole.WriteLine("Key: {0}, Value: {1}", entry.Key, entry.Value);
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Show", e);
            }
        } 
    }
}
