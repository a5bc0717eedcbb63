/*
 * Three button identifiers, valued 0 to 2 in declaration order.
 */
namespace PaddyDotNet
{
    public enum LightroomButton
    {
        Button1,
        Button2,
        Button3,
    }
}
