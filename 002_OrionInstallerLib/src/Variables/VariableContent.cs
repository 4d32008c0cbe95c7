namespace OrionInstallerLib.Variables
{
    /// <summary>
    /// A value of type T given either as T itself or as text that may hold $(Name) references or
    /// be a bare variable name. Text is evaluated again on every call, so a variable changed later
    /// changes the result.
    /// </summary>
    public abstract class VariableContent<T>
    {
        private readonly string _content;
        private readonly bool _isLiteral;
        private readonly T _value;

        protected VariableContent(string content)
        {
            _content = content;
        }

        protected VariableContent(T value)
        {
            _value = value;
            _isLiteral = true;
        }

        /// <summary>
        /// True when the text is a valid T; value is the parsed T, or the fallback on false.
        /// </summary>
        protected abstract bool IsContentValue(string content, out T value);

        /// <summary>
        /// The literal T; else the text with its variables substituted; else the value of the
        /// variable the text names; else the value IsContentValue gave for the substituted text.
        /// </summary>
        public T Evaluate(VariablesManager variablesManager)
        {
            if (_isLiteral)
            {
                return _value;
            }

            T value;
            if (IsContentValue(variablesManager.ReplaceVariablesWithValues(_content), out value))
            {
                return value;
            }

            var namedValue = _content == null ? null : variablesManager.Evaluate(_content);
            T namedResult;
            if (namedValue != null && IsContentValue(namedValue, out namedResult))
            {
                return namedResult;
            }

            return value;
        }
    }
}
