/*
 * Product numbers for two X-keys models, written in hex.
 */
namespace PaddyDotNet.XKeys
{
    enum XKeysModelPid
    {
        ProMWII = 0x2A7,
        ProSE = 0x289
    }
}
