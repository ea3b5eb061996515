/*
 * Folds integers into one value starting at 5381. Each Add multiplies by 33 via shift-and-add,
 * then XORs in the input, and ToString gives lowercase hex.
 */
using System;
using System.Globalization;

namespace VirtualTemplates
{
    internal class HashCode
    {
        private int code;

        public HashCode()
        {
            code = 5381;
        }

        public void Add(int h)
        {
            code = ((code << 5) + code) ^ h;
        }

        public override string ToString()
        {
            return code.ToString("x", CultureInfo.InvariantCulture);
        }
    }
}
