/*
 * Keeps one text table per domain, and each table maps event ids to message strings. Domain
 * numbers start at 1, so domain n uses table n-1. Tables are saved and loaded in array order, so a
 * stream only loads correctly if it was written with the same number of domains in the same order.
 * Lookups, additions, display and clearing all lock on the array's sync root.
 */
namespace DRAVEVIO.Robotics.Dcl
{
    internal class EventText : FPBase, System.IDisposable
    {
        private EventTextTable[] _textTable;

        public EventText(int noOfDomains)
        {
            // Zero passes this check and gives an empty array.
            if (noOfDomains < 0)
                throw new System.ArgumentException(string.Format("The number of domains must be a positive number. EventText in {0}", ToString()));
            try
            {
                if (_textTable == null)
                {
                    _textTable = new EventTextTable[noOfDomains];
                    for (int i = 0; i < noOfDomains; i++)
                        _textTable[i] = new EventTextTable();
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "EventText", e);
            }
        }

        public void Save(System.IO.BinaryWriter bw)
        {
            int i = 0;
            // Each table writes its own count prefix, so the stream is just the tables one after
            // another in domain order.
            foreach (EventTextTable t in _textTable)
            {
                t.Save(bw);
                NetTrace.Write("[Dcl.EventLog] Domain {0} saved\n", i);
                i++;
            }
            bw.Flush();
        }

        public bool Load(System.IO.BinaryReader br)
        {
            int i = 0;
            foreach (EventTextTable t in _textTable)
            {
                // Loading stops at the first table that fails. Tables loaded before it keep their
                // new contents, and the failing table is left empty by its own Load.
                if (!t.Load(br))
                {
                    NetTrace.Write("[Dcl.EventLog] Domain {0} load fail\n", i);
                    return false;
                }
                NetTrace.Write("[Dcl.EventLog] Domain {0} loaded OK {1} \n", i, System.Environment.TickCount);
                i++;
            }
            return true;
        }

        /// <summary>
        /// Empties each table but keeps the array, so the same domains can be filled again
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_textTable != null)
                {
                    int i;
                    lock (_textTable.SyncRoot)
                    {
                        for (i = 0; i < _textTable.Length; i++)
                        {
                            if (_textTable[i] != null)
                                _textTable[i].Clear();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        public string GetText(EventLog.DomainType domain, int id)
        {
            string text = string.Empty;
            // Domain values of zero or below have no table, so the caller gets a fixed marker
            // string instead of an exception.
            if ((int)domain <= 0)
            {
                NetTrace.Write("[Dcl.EventLog] GetText invalid elog - domain: {0} id: {1}\n", (int)domain, id);
                return "Invalid elog";
            }

            try
            {
                EventTextTable domainTable;
                lock (_textTable.SyncRoot)
                {
                    // Example: domain 3 reads _textTable[2].
                    domainTable = _textTable[(int)domain - 1];
                    // For an id that is not in the table, the Hashtable indexer gives null, so the
                    // result is null, not an empty string.
                    text = domainTable.Get(id);
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetText", e);
            }
            return text;
        }

        public void AddText(int domain, int id, string msg)
        {
            if (domain <= 0)
                ExceptionHelp.GenerateException(this, "AddText", "Domain number must be larger than zero");
            try
            {
                lock (_textTable.SyncRoot)
                    _textTable[domain - 1].Add(id, msg);
            }
            catch (System.ArgumentException aE)
            {
                // Hashtable.Add raises ArgumentException when the key is already present, so this
                // branch reports a duplicate id within that domain.
                ExceptionHelp.HandleException(this, "AddText", aE, string.Format("Event message already exists - domain: {0} id: {1}", domain, id));
            }
            catch (System.Exception e)
            {
                // Other failures, such as a domain number above the number of tables, are written
                // to the console with the inputs before going to the exception helper.
                DclConsole.WriteLine("[Dcl.EventLog] EventText.AddText({0}, {1}, {2})", domain, id, msg);
                DclConsole.WriteLine("               Exception: '{0}'", e.Message);
                ExceptionHelp.GenerateException(this, "AddText", e);
            }
        }

        public void Show(EventLog.DomainType domain)
        {
            if ((int)domain <= 0)
                ExceptionHelp.GenerateException("EventText.cs", "Show", "Domain number must be larger than zero");

            try
            {
                EventTextTable eventTextTable;
                lock (_textTable.SyncRoot)
                {
                    eventTextTable = _textTable[(int)domain - 1];
                    if (eventTextTable != null)
                        eventTextTable.Show();
                    else
                        DclConsole.WriteLine("[Dcl.EventLog] EventText.ShowEventTextTable is NULL...");
                }

            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException("EventText.cs", "Show", e);
            }
        }
    }
}
