// Stand-in for Facepunch.Steamworks 1.x Client and Config (Facepunch.Steamworks): see README.md.
using System;

namespace Facepunch.Steamworks
{
    // Steam is not had here: the client never becomes valid.
    public class Client : IDisposable
    {
        public Client(uint appId)
        {
        }

        public bool IsValid
        {
            get { return false; }
        }

        public static bool RestartIfNecessary(uint appid)
        {
            return false;
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class Config
    {
        public static void ForUnity(string platform)
        {
        }
    }
}
