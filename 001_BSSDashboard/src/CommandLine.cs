using System;

namespace BSSDashboard
{
    /// <summary>
    /// The program's options: /culture:NAME (or -culture:NAME) picks the language of the texts.
    /// </summary>
    public class CommandLine
    {
        public CommandLine()
        {
            Culture = string.Empty;
        }

        /// <summary>Empty unless the command line names a culture.</summary>
        public string Culture { get; private set; }

        public void Parse(string[] args)
        {
            foreach (string arg in args)
            {
                string option = arg.TrimStart('/', '-');
                if (option.StartsWith("culture:", StringComparison.OrdinalIgnoreCase))
                {
                    Culture = option.Substring("culture:".Length).Trim();
                }
            }
        }
    }
}
