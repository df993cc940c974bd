/*
 * Pairs a System.Security.SecureString with the masking character that is shown in place of each
 * typed character, a filled circle by default.
 */
using System.Windows.Controls;

namespace Renmenia.Models
{
    internal class SecureString
    {
        System.Security.SecureString _secureString = new System.Security.SecureString();
        public System.Security.SecureString secureString => _secureString;

        char _passwordChar = '●';

        public char PasswordChar
        {
            get => _passwordChar;
            set => _passwordChar = value;
        }
    }
}
