/*
 * Key names for PlayerPrefs, each equal to the name of its own constant, plus a default volume of
 * 0.6.
 */
namespace torvavan.headshot
{
    public class Settings
    {
        public const string Sensitivity = nameof(Sensitivity);
        public const string VerticalSensitivity = nameof(VerticalSensitivity);
        public const string Ip = nameof(Ip);
        public const string Port = nameof(Port);
        public const string ResolutionWidth = nameof(ResolutionWidth);
        public const string ResolutionHeight = nameof(ResolutionHeight);
        public const string ShowStats = nameof(ShowStats);
        public const string Volume = nameof(Volume);
        
        public const float DefaultVolume = .6f;
    }
}
