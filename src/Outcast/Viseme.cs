namespace Outcast
{
    // Mouth shapes (Preston Blair set); a value n drives the Animator parameter "Viseme<n>".
    public enum Viseme
    {
        Rest = 0,
        AI,
        E,
        O,
        U,
        CDGKNRSThYZ,
        FV,
        L,
        MBP,
        WQ
    }
}
