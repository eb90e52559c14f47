/*
 * An eye tracking profile with a fixed name; the private constructor means it can only be created
 * through Factory.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// A named eye tracking profile.
/// </summary>
[RubiconObjectProxyable]
public class EyeTrackingProfile
{
    public static EyeTrackingProfile Factory(string profileName)
    {
        return new EyeTrackingProfile {Name = profileName};
    }

    private EyeTrackingProfile()
    {
    }

    public string Name { get; private set; }
}
