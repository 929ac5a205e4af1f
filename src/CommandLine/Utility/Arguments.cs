/*
 * Parses a command-line argument array into switch names and values. A switch starts with "-",
 * "--" or "/", and a value can follow it either as the next entry or after "=". The pending-switch
 * variable carries a switch name from one entry to the next until a value arrives. A switch with
 * no value before the next switch or the end is stored as "true". Quotes around values are
 * removed, and only the first value given for a name is kept.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;


namespace QuareVel.CommandLine.Utility
{
    public  class Arguments
    {
        /// <summary>
        /// Filled once by the constructor and only read afterwards through the indexer;
        /// StringDictionary matches keys without regard to case.
        /// </summary>
        StringDictionary Parameters;

        // Konstruktor 
        public Arguments(string[] args)
        {
            Parameters = new StringDictionary();  
            // Split with count 3 gives 1 part for a plain value, 2 for "-name" (leading empty part
            // plus name) and 3 for "-name=value"; only the first '=' of a switch splits, so "-a=b=c"
            // keeps "b=c" as value and a plain value such as "a=b" stays whole.
            Regex Spliter = new Regex(@"^-{1,2}|^/|(?<=^[-/][^=]*)=",    
                                        RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Removes one optional quote, single or double, from each end; the lazy group leaves
            // the closing quote outside the capture, so 'abc' becomes abc.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                                        RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Name of the switch still waiting for its value; it carries state across loop
            // iterations.
            string Parameter = null;
            string[] Parts;

            foreach (string Txt in args)
            {
                Parts = Spliter.Split(Txt,3); 
                switch (Parts.Length)
                {
                    case 1:
                        // A plain value with no pending switch is dropped.
                        if (Parameter != null)
                        {
                            // If a name appears twice, the first value stays and later ones are
                            // ignored.
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;
                    case 2:
                        // A new switch arriving while another is pending turns the pending one
                        // into a flag with the value "true".
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        break;
                    case 3:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        if (!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }
                        Parameter = null;
                        break;
                }

            }
            // A switch left pending at the end of the arguments also becomes "true".
            if (Parameter != null)
            {
                if (!Parameters.ContainsKey(Parameter))
                    Parameters.Add(Parameter, "true");
            }
        }

        public string this [string Param]
        {
            get
            {
                // Returns null for a name that was never given, which is how callers detect
                // missing switches.
                return(Parameters[Param]);
            }
        }
    }
}
