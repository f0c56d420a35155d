/*
 * Pairs a verb name with the command it runs. Both values are set once in the constructor and can
 * only be read afterwards, as for the "open" verb added to a program entry.
 */
namespace FileAssociation
{
    public class ProgramVerb
    {
        private string command;
        private string name;

        public string Command
        {
            get { return command; }
        }

        public string Name
        {
            get { return name; }
        }

        public ProgramVerb(string name, string command)
        {
            this.name = name;
            this.command = command;
        }
    }
}
