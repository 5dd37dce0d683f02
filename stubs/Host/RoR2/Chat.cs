/*
 * Stand-in for the game's chat: a broadcast line is printed to the console as every player would
 * see it.
 */
using System;

namespace RoR2
{
    public static class Chat
    {
        public class SimpleChatMessage
        {
            public string baseToken;
            public string[] paramTokens;
        }

        public static void SendBroadcastChat(SimpleChatMessage message) =>
            Console.WriteLine("[Chat] " + string.Format(message.baseToken, message.paramTokens));
    }
}
