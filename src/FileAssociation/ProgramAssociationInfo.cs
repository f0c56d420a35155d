/*
 * Registers one ProgID under HKEY_CLASSES_ROOT together with its shell verbs. Exists and Create
 * deal with the ProgID key itself, and AddVerb writes one verb's command line. Every registry
 * failure in Create or AddVerb comes back as RegistryException with the cause attached.
 */
using System;
using Microsoft.Win32;

namespace FileAssociation
{
    /// <summary>
    /// A program's ProgID key under HKEY_CLASSES_ROOT, with its verbs under shell\.
    /// </summary>
    public class ProgramAssociationInfo
    {
        private string progId;

        public ProgramAssociationInfo(string progId)
        {
            this.progId = progId;
        }

        public bool Exists
        {
            get
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId))
                {
                    return key != null;
                }
            }
        }

        public void Create()
        {
            try
            {
                // CreateSubKey opens the key if it already exists, so this does nothing to a
                // registered ProgID; the handle is closed at once since nothing is written here.
                Registry.ClassesRoot.CreateSubKey(progId).Close();
            }
            catch (Exception ex)
            {
                throw new RegistryException("Cannot create " + progId + ".", ex);
            }
        }

        /// <summary>
        /// Writes the verb's command as the default value of shell\name\command.
        /// </summary>
        public void AddVerb(ProgramVerb verb)
        {
            try
            {
                // CreateSubKey makes every missing level of the path, so AddVerb works without
                // Create first; for ProgID "P" and verb "open" it writes P\shell\open\command.
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progId + @"\shell\" + verb.Name + @"\command"))
                {
                    key.SetValue("", verb.Command);
                }
            }
            catch (Exception ex)
            {
                throw new RegistryException("Cannot add the verb " + verb.Name + " to " + progId + ".", ex);
            }
        }
    }
}
