/*
 * Turns an encoded string back into text by XORing each character with an integer key. It returns
 * null when called from another assembly.
 */
using Microsoft.CSharp.RuntimeBinder;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

internal class Module1
{
    public static string XorDecode(string text, int key)
    {
        // The loop runs at most once and acts as a check: a caller whose assembly full name
        // differs from this one gets null.
        while (Assembly.GetExecutingAssembly().FullName != Assembly.GetCallingAssembly().FullName)
        {
            return null;
        }
        StringBuilder builder = new StringBuilder();
        string source = text;
        int index = 0;
        while (index < source.Length)
        {
            char c = source[index];
            // c ^ key is an int, and the cast to char keeps only its low 16 bits, so higher key
            // bits do not change the output.
            builder.Append((char)(c ^ key));
            index++;
        }
        return builder.ToString();
    }
}
