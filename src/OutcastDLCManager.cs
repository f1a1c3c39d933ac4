/*
 * Reports whether a file named gold.gold exists in the application data folder.
 */
using System.IO;
using UnityEngine;

public class OutcastDLCManager
{
    public static bool CheckPreOrderBonus()
    {
        string path = Path.Combine(Application.dataPath, "gold.gold");
        return File.Exists( path );
    }
}
