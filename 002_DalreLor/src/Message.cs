/*
 * Wraps a message key and a fallback text, and resolves them to the final string through
 * Main.msgGet each time the message is resolved, converted to string or printed.
 */
namespace DalreLor
{
    public sealed class Message
    {
        private string _key;
        private string _fallback;
        public Message(string key,string fallback)
        {
            _key = key;
            _fallback = fallback;
        }
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
        public string Fallback
        {
            get
            {
                return _fallback;
            }
            set
            {
                _fallback = value;
            }
        }
        /// <summary>
        /// The lookup is not cached, so a later change to Key or Fallback affects the next call.
        /// ToString and the implicit string conversion both go through here.
        /// </summary>
        public string Resolve()
        {
            string fallback = _fallback;
            return Main.msgGet(_key,fallback);
        }
        public static implicit operator string(Message message)
        {
            return message.Resolve();
        }
        public sealed override string ToString()
        {
            return Resolve();
        }
    }
}
