/*
 * Reads and writes one file extension's key under HKEY_CLASSES_ROOT, whose default value holds the
 * ProgID. Each member opens the key anew and disposes it before returning, so no handle stays open
 * between calls. Failures to read an unregistered extension or to write come back as
 * RegistryException, with the cause attached where there is one.
 */
using System;
using Microsoft.Win32;

namespace FileAssociation
{
    /// <summary>
    /// An extension's key under HKEY_CLASSES_ROOT, whose default value names the ProgID that
    /// opens it.
    /// </summary>
    public class FileAssociationInfo
    {
        private string extension;

        public FileAssociationInfo(string extension)
        {
            this.extension = extension;
        }

        public bool Exists
        {
            get
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        /// Reading throws when the extension has no key; a default value that is absent or not a
        /// string reads as null because of the "as string" cast.
        /// </summary>
        public string ProgID
        {
            get
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
                {
                    if (key == null)
                        throw new RegistryException("Extension " + extension + " is not registered.");
                    return key.GetValue("") as string;
                }
            }
            set
            {
                try
                {
                    // Opened writable and not created, so the key must exist (see Create); for a
                    // missing key the null key's call fails inside the try and comes back as
                    // RegistryException.
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension, true))
                    {
                        key.SetValue("", value);
                    }
                }
                catch (Exception ex)
                {
                    throw new RegistryException("Cannot set the ProgID of " + extension + ".", ex);
                }
            }
        }

        public void Create(string progId)
        {
            try
            {
                // CreateSubKey also opens a key that already exists, so calling Create again just
                // writes the new ProgID over the old default value.
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(extension))
                {
                    key.SetValue("", progId);
                }
            }
            catch (Exception ex)
            {
                throw new RegistryException("Cannot create " + extension + ".", ex);
            }
        }
    }
}
