/*
 * SetKey must run first; after that, the permutation s and the indices x and y carry over between
 * ProcessBytes calls, so data split over several calls gives the same bytes as one call.
 */
namespace pdfMachineMerge
{
    /// <summary>
    /// The RC4 stream cipher: SetKey runs the key schedule, ProcessBytes XORs the keystream in.
    /// </summary>
    class RC4
    {
        private byte[] s = new byte[256];
        private int x, y;

        public void SetKey(byte[] key)
        {
            for (int i = 0; i < 256; i++) s[i] = (byte)i;
            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                // The key repeats cyclically, so a 5-byte key is used again every 5 steps.
                j = (j + s[i] + key[i % key.Length]) & 0xff;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }
            // Resetting the indices makes each new key start its keystream from the beginning.
            x = y = 0;
        }

        public void ProcessBytes(byte[] input, int inOff, int length, byte[] output, int outOff)
        {
            for (int i = 0; i < length; i++)
            {
                x = (x + 1) & 0xff;
                y = (y + s[x]) & 0xff;
                byte t = s[x]; s[x] = s[y]; s[y] = t;
                output[outOff + i] = (byte)(input[inOff + i] ^ s[(s[x] + s[y]) & 0xff]);
            }
        }
    }
}
