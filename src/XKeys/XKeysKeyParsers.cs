/*
 * Turns a raw Pro58 report into the numbers of the keys held down. The report's first byte is
 * skipped, and each of the next nine carries up to seven key bits. A fixed set of bit tests maps
 * those bits onto key numbers 1 to 58, each number used once.
 */
using System.Collections.Generic;

namespace PaddyDotNet.XKeys
{
    /// <summary>
    /// The parser is static and keeps no state between calls.
    /// </summary>
    class XKeysKeyParsers
    {
        // Parses Pro58 input. Each pressed key is added to an array.
        internal static int[] GetPressedKeys_Pro58(byte[] data)
        {
            // Data must hold at least 10 bytes, since data[1] through data[9] are read; data[0] is
            // never looked at. Keys are added in byte-then-bit order, so the result is not sorted
            // by key number. A report with no set bits gives an empty array.
            List<int> pressedKeys = new List<int>();

            // first data byte
            if ((data[1 + 0] & 0x01) == 0x01)
                pressedKeys.Add(1);
            // Within a byte, the first two bits step the key number by 9 and the rest by 8, so the
            // first byte gives 1, 10, 19, 27, 35, 43, 51.
            if ((data[1 + 0] & 0x02) == 0x02)
                pressedKeys.Add(10);
            if ((data[1 + 0] & 0x04) == 0x04)
                pressedKeys.Add(19);
            // In each of the first eight bytes, the 0x08 bit is key 26 plus the byte's position:
            // 27 here and 34 in the eighth byte.
            if ((data[1 + 0] & 0x08) == 0x08)
                pressedKeys.Add(27);
            if ((data[1 + 0] & 0x10) == 0x10)
                pressedKeys.Add(35);
            if ((data[1 + 0] & 0x20) == 0x20)
                pressedKeys.Add(43);
            if ((data[1 + 0] & 0x40) == 0x40)
                pressedKeys.Add(51);

            // second data byte
            if ((data[1 + 1] & 0x01) == 0x01)
                pressedKeys.Add(2);
            // Each following byte shifts its column up by one, so the second byte gives 2, 11, 20,
            // 28, 36, 44, 52.
            if ((data[1 + 1] & 0x02) == 0x02)
                pressedKeys.Add(11);
            if ((data[1 + 1] & 0x04) == 0x04)
                pressedKeys.Add(20);
            if ((data[1 + 1] & 0x08) == 0x08)
                pressedKeys.Add(28);
            if ((data[1 + 1] & 0x10) == 0x10)
                pressedKeys.Add(36);
            if ((data[1 + 1] & 0x20) == 0x20)
                pressedKeys.Add(44);
            if ((data[1 + 1] & 0x40) == 0x40)
                pressedKeys.Add(52);

            // third data byte
            if ((data[1 + 2] & 0x01) == 0x01)
                pressedKeys.Add(3);
            if ((data[1 + 2] & 0x02) == 0x02)
                pressedKeys.Add(12);
            if ((data[1 + 2] & 0x04) == 0x04)
                pressedKeys.Add(21);
            if ((data[1 + 2] & 0x08) == 0x08)
                pressedKeys.Add(29);
            if ((data[1 + 2] & 0x10) == 0x10)
                pressedKeys.Add(37);
            if ((data[1 + 2] & 0x20) == 0x20)
                pressedKeys.Add(45);
            if ((data[1 + 2] & 0x40) == 0x40)
                pressedKeys.Add(53);

            // fourth data byte
            if ((data[1 + 3] & 0x01) == 0x01)
                pressedKeys.Add(4);
            // For example, a fourth data byte of 0x03 reports keys 4 and 13.
            if ((data[1 + 3] & 0x02) == 0x02)
                pressedKeys.Add(13);
            if ((data[1 + 3] & 0x04) == 0x04)
                pressedKeys.Add(22);
            if ((data[1 + 3] & 0x08) == 0x08)
                pressedKeys.Add(30);
            if ((data[1 + 3] & 0x10) == 0x10)
                pressedKeys.Add(38);
            if ((data[1 + 3] & 0x20) == 0x20)
                pressedKeys.Add(46);
            if ((data[1 + 3] & 0x40) == 0x40)
                pressedKeys.Add(54);

            // fifth data byte
            if ((data[1 + 4] & 0x01) == 0x01)
                pressedKeys.Add(5);
            if ((data[1 + 4] & 0x02) == 0x02)
                pressedKeys.Add(14);
            if ((data[1 + 4] & 0x04) == 0x04)
                pressedKeys.Add(23);
            if ((data[1 + 4] & 0x08) == 0x08)
                pressedKeys.Add(31);
            if ((data[1 + 4] & 0x10) == 0x10)
                pressedKeys.Add(39);
            if ((data[1 + 4] & 0x20) == 0x20)
                pressedKeys.Add(47);
            if ((data[1 + 4] & 0x40) == 0x40)
                pressedKeys.Add(55);

            // sixth data byte
            if ((data[1 + 5] & 0x01) == 0x01)
                pressedKeys.Add(6);
            if ((data[1 + 5] & 0x02) == 0x02)
                pressedKeys.Add(15);
            if ((data[1 + 5] & 0x04) == 0x04)
                pressedKeys.Add(24);
            if ((data[1 + 5] & 0x08) == 0x08)
                pressedKeys.Add(32);
            if ((data[1 + 5] & 0x10) == 0x10)
                pressedKeys.Add(40);
            if ((data[1 + 5] & 0x20) == 0x20)
                pressedKeys.Add(48);
            // Bit 0x80 is not tested in any byte, so at most seven keys per byte can be reported.
            if ((data[1 + 5] & 0x40) == 0x40)
                pressedKeys.Add(56);

            // seventh data byte
            if ((data[1 + 6] & 0x01) == 0x01)
                pressedKeys.Add(7);
            if ((data[1 + 6] & 0x02) == 0x02)
                pressedKeys.Add(16);
            if ((data[1 + 6] & 0x04) == 0x04)
                pressedKeys.Add(25);
            if ((data[1 + 6] & 0x08) == 0x08)
                pressedKeys.Add(33);
            if ((data[1 + 6] & 0x10) == 0x10)
                pressedKeys.Add(41);
            if ((data[1 + 6] & 0x20) == 0x20)
                pressedKeys.Add(49);
            if ((data[1 + 6] & 0x40) == 0x40)
                pressedKeys.Add(57);

            // eighth data byte
            if ((data[1 + 7] & 0x01) == 0x01)
                pressedKeys.Add(8);
            if ((data[1 + 7] & 0x02) == 0x02)
                pressedKeys.Add(17);
            if ((data[1 + 7] & 0x04) == 0x04)
                pressedKeys.Add(26);
            if ((data[1 + 7] & 0x08) == 0x08)
                pressedKeys.Add(34);
            if ((data[1 + 7] & 0x10) == 0x10)
                pressedKeys.Add(42);
            if ((data[1 + 7] & 0x20) == 0x20)
                pressedKeys.Add(50);
            // The eighth byte's top tested bit gives 58, the highest key number.
            if ((data[1 + 7] & 0x40) == 0x40)
                pressedKeys.Add(58);

            // ninth data byte
            if ((data[1 + 8] & 0x01) == 0x01)
                pressedKeys.Add(9);
            // The ninth byte carries only keys 9 and 18. With seven keys in each of the first
            // eight bytes, that makes 58 in total.
            if ((data[1 + 8] & 0x02) == 0x02)
                pressedKeys.Add(18);

            // For example, data[1] = 0x05 and data[2] = 0x40 give [1, 19, 52].
            return pressedKeys.ToArray();
        }

    }
}
