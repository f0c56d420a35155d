/*
 * Points file extensions at a program identifier through FileAssociationInfo and
 * ProgramAssociationInfo. CheckAssociation reports which extensions are absent or point elsewhere.
 * The Associate overloads create any missing extension entry and then set its identifier. The
 * overload that takes an executable path also makes sure the program entry exists and gives it an
 * "open" verb for that path.
 */
using System.Collections.Generic;

namespace FileAssociation
{
    class AssociationManager
    {
        /// <summary>
        /// Returns the extensions that are missing or point to a different ProgID, that is, the
        /// ones that still need to be associated.
        /// </summary>
        public string[] CheckAssociation(string progId, params string[] extensions)
        {
            List<string> notAssociated = new List<string>();
            foreach (string extName in extensions)
            {
                FileAssociationInfo inf = new FileAssociationInfo(extName);
                if (!inf.Exists || inf.ProgID != progId)
                    notAssociated.Add(extName);
            }
            return notAssociated.ToArray();
        }
        public void Associate(string progId, string executablePath, params string[] extensions)
        {
            foreach (string extName in extensions)
            {
                FileAssociationInfo fai = new FileAssociationInfo(extName);
                // The identifier is passed at creation and assigned again afterwards, so an
                // existing entry that points to another program is redirected too.
                if (!fai.Exists)
                    fai.Create(progId);
                fai.ProgID = progId;
            }

            // The program entry is handled once after the loop, since every extension shares the
            // same identifier.
            ProgramAssociationInfo pai = new ProgramAssociationInfo(progId);
            if (!pai.Exists)
                pai.Create();
            pai.AddVerb(new ProgramVerb("open", executablePath));
        }
        /// <summary>
        /// This overload only points extensions at the identifier and leaves the program entry and
        /// its verbs untouched.
        /// </summary>
        public void Associate(string progId, params string[] extensions)
        {
            foreach (string extName in extensions)
            {
                FileAssociationInfo fai = new FileAssociationInfo(extName);
                if (!fai.Exists)
                    fai.Create(progId);
                fai.ProgID = progId;
            }
        }
    }
}
