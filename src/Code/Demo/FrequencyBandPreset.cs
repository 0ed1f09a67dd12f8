namespace Code.Demo
{
    /// <summary>
    /// Named frequency bands; Custom uses the component's own low and high bounds.
    /// </summary>
    public enum FrequencyBandPreset
    {
        SubBass,
        Bass,
        LowMid,
        Mid,
        HighMid,
        Presence,
        Brilliance,
        Custom
    }
}
