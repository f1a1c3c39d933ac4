// Older name of the design constants: DesignParameters.Gun.Weight is Gun.Weights.
public static class DesignParameters
{
    public static class Gun
    {
        public static class Weight
        {
            public const global::Gun.Weights Heavy = global::Gun.Weights.Heavy;
        }
    }
}
