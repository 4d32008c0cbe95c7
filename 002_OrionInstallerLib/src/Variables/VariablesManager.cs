/*
 * Holds an ordered list of value sources for each variable name, with names compared
 * case-insensitively. Add appends a source and Set replaces all sources for a name. Evaluate
 * returns the first non-null source value. Enumerating yields each name with its value evaluated
 * at that moment. ReplaceVariablesWithValues substitutes "$(Name)" tokens using those values.
 */
using System;
using System.Collections.Generic;

namespace OrionInstallerLib.Variables
{
    public class VariablesManager : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, List<IVariable>> _variables = new Dictionary<string, List<IVariable>>(StringComparer.OrdinalIgnoreCase);

        public void Add(string variableName, IVariable variable)
        {
            List<IVariable> variableList;
            if (!_variables.TryGetValue(variableName, out variableList))
            {
                variableList = new List<IVariable>();
                _variables.Add(variableName, variableList);
            }
            
            // Sources are kept in the order added, which is the order Evaluate tries them.
            variableList.Add(variable);
        }

        public void Set(string variableName, IVariable variable)
        {
            // If the name already exists in another casing, the dictionary keeps the original key
            // casing.
            _variables[variableName] = new List<IVariable> { variable };
        }

        public string ReplaceVariablesWithValues(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                // Null input also comes back as an empty string, never null.
                return string.Empty;
            }

            foreach (var variable in this)
            {
                var id = "$(" + variable.Key + ")";

                // string.Replace is case-sensitive, so the token must use the key casing of the
                // first Add. A null value removes the token. Example: Path = "C:\x" turns
                // "$(Path)\bin" into "C:\x\bin".
                source = source.Replace(id, variable.Value);
            }
            return source;
        }

        public string Evaluate(string variableName)
        {
            List<IVariable> variableList;
            if (!_variables.TryGetValue(variableName, out variableList))
            {
                return null;
            }

            foreach (var variable in variableList)
            {
                var value = variable.Value;
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Flattens the lists into one pair per source, so a name with two sources appears twice.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IVariable>> Variables
        {
            get
            {
                foreach (var variableEntry in _variables)
                {
                    foreach (var variable in variableEntry.Value)
                    {
                        yield return new KeyValuePair<string, IVariable>(variableEntry.Key, variable);
                    }
                }
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            foreach (var variableEntry in _variables)
            {
                yield return new KeyValuePair<string, string>(variableEntry.Key, Evaluate(variableEntry.Key));
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
