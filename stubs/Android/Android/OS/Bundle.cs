// Stand-in for Android.OS.Bundle (Mono.Android): an activity's saved state; the stand-in device never saves
// any, so activities are created with none.
namespace Android.OS
{
    public class Bundle
    {
    }
}
