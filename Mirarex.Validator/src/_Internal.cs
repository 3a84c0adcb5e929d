/// <summary>
/// Holds the version as compile-time string constants in two forms.
/// </summary>
static class _Internal
{
    public const string VersionName = "1.38.4";
    public const string Version = VersionName + ".0";
}
