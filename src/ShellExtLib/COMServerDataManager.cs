/*
 * Holds the list of coclass registrars for the COM server. ClassFactory keeps one shared instance,
 * and each new CoClassRegistrar adds itself to it. The live list is handed out directly, so
 * callers see later changes and can make their own.
 */
using System.Collections.Generic;

namespace ShellExtLib
{
    public class COMServerDataManager
    {
        private List<CoClassRegistrar> _registrations = new List<CoClassRegistrar>();

        public COMServerDataManager()
        {
            
        }
        public void AddRegistry(CoClassRegistrar entry)
        {
            _registrations.Add(entry);
        }
        public void RemoveRegistry(CoClassRegistrar entry)
        {
            // List.Remove drops only the first matching entry and does nothing when none matches.
            _registrations.Remove(entry);
        }
        public List<CoClassRegistrar> Registrations
        {
            get { return _registrations; }
        }
    }
}
