using System;
using System.Collections;
using System.Collections.Generic;

namespace FractalGenerator
{
    /// <summary>
    /// The oldest entry is dropped first once more than maxCount files are held.
    /// </summary>
    public class MostRecentFiles
    {
        // Queue die de drie (of meer) meest recente bestanden bijhoudt
        Queue files;

        // maximaal aantal bestanden, wordt geinitialiseerd in de constructor
        int maxCount;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxCount">Het maximaal aantal bestanden dat bijgehouden moet worden</param>
        public MostRecentFiles(int maxCount)
        {
            this.maxCount = maxCount;
            files = new Queue();
        }

        /// <summary>
        /// Retourneert het aantal bestanden in de lijst
        /// </summary>
        public int Count
        {
            get
            {
                return files.Count;
            }
        }

        /// <summary>
        /// Retourneert het maximaal aantal bestanden dat bijgehouden kan worden
        /// </summary>
        public int MaxCount
        {
            get
            {
                return this.maxCount;
            }
        }

        /// <summary>
        /// Retourneert een array met alle bestanden die bijgehouden worden, van minst recent toegevoegd naar meest recent toegevoegd
        /// </summary>
        public MostRecentFile[] GetFileList()
        {
            object[] objectFiles = files.ToArray();
            MostRecentFile[] result = new MostRecentFile[objectFiles.Length];
            objectFiles.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Retourneert true als het gegeven bestand in de queue zit, anders false
        /// </summary>
        /// <param name="fileName">Bestandsnaam (met pad!)</param>
        public bool Contains(string fileName)
        {
            // Compares paths with ToLower, so matching ignores case under the current culture.
            string compareData = fileName.ToLower();
            foreach (MostRecentFile mrf in files)
            {
                string strMrf = mrf.FileName.ToLower();
                if (string.Compare(strMrf, compareData) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Retourneert het index van de fileName in de queue. Als het bestand niet in files voorkomt wordt -1 geretourneerd, anders een waarde >= 0
        /// </summary>
        /// <param name="fileName">Bestandsnaam (met pad!)</param>
        public int GetIndex(string fileName)
        {
            string compareData = fileName.ToLower();
            int count = 0;
            foreach (MostRecentFile mrf in files)
            {
                string strMrf = mrf.FileName.ToLower();
                if (string.Compare(strMrf, compareData) == 0)
                    return count;
                count++;
            }
            return -1;
        }

        /// <summary>
        /// Voegt het gegeven bestand toe aan de queue, mits het bestand nog niet in de queue zit
        /// </summary>
        /// <param name="mrf">Het toe te voegen bestand</param>
        public void Add(MostRecentFile mrf)
        {
            // A duplicate is not moved to the newest position; the list order stays unchanged.
            if (!Contains(mrf.FileName))
            {
                files.Enqueue(mrf);
                // A while loop also trims correctly if maxCount is 0 or less, which leaves the
                // queue empty.
                while (files.Count > maxCount)
                    files.Dequeue();
            }
        }

        /// <summary>
        /// Verwijdert het gegeven bestand uit de queue, mits het bestand in de queue zit
        /// </summary>
        /// <param name="fileName">Bestandsnaam (met pad!)</param>
        public void Remove(string fileName)
        {
            if (!Contains(fileName)) return;
            // Rebuilds the queue without the matching entries and keeps the order of the others.
            Queue temp = new Queue();
            foreach (MostRecentFile m in files)
                if (string.Compare(m.FileName, fileName, true) != 0)
                    temp.Enqueue(m);
            files = temp;
        }

        /// <summary>
        /// Verwijderd alles uit de queue
        /// </summary>
        public void Clear()
        {
            files.Clear();
        }
    }
}
