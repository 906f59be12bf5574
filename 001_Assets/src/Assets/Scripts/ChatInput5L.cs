/*
 * Turns one submitted terminal line into the reply lines to print. The input is trimmed and
 * matched against a fixed set of commands, ignoring case. Any other text gets a not-recognized
 * line that quotes the trimmed input.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Command handler of the terminal panel: answers each submitted line with the lines to type out.
    /// </summary>
    public class ChatInput5L : MonoBehaviour
    {
        [Tooltip("User name shown in the prompt")]
        public string m_User = "user";

        public List<string> ProcessCommand(string input)
        {
            List<string> reply = new List<string>();
            string command = input.Trim();
            // Blank or whitespace-only input returns an empty list, so nothing is printed.
            if (command.Length == 0)
            {
                return reply;
            }

            // Only the lowered copy is matched, so " HELP " runs help. The default reply quotes
            // the trimmed text with its original case, so "Foo" is echoed as 'Foo'.
            switch (command.ToLowerInvariant())
            {
                case "help":
                    reply.Add("help     lists the commands");
                    reply.Add("whoami   shows the user");
                    break;
                case "whoami":
                    reply.Add(m_User);
                    break;
                default:
                    reply.Add("'" + command + "' is not recognized as a command.");
                    break;
            }
            return reply;
        }
    }
}
