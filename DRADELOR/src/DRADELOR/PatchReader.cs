using System;

namespace DRADELOR {
    /// <summary>
    /// The PatchReader provides read access to the samples stored in a Patch.
    /// It offers functions for traditional IO sequential reading, as well as
    /// some helpers for digital audio mixing.
    /// </summary>
    public class PatchReader {
        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="data">The data to read data from.</param>
        internal PatchReader(int[] data) {
            mData = data;
            mDataPos = 0;
        }

        /// <summary>
        /// Mix accumulates samples from the reader with an existing buffer.
        /// </summary>
        /// <param name="dest">The destination buffer.</param>
        /// <param name="offset">The offset within the destination buffer.</param>
        /// <param name="samples">The maximum number of samples to mix.</param>
        /// <returns>True if more samples is avaliable from the reader, false otherwise.</returns>
        public bool Mix(int[] dest, int offset, int samples) {
            // The count is clipped to the samples left. For example, with 100 left and 256
            // requested, 100 are mixed. Values are added, not assigned, so dest must be cleared by
            // the caller and hold at least offset plus that count.
            int avaliable = Math.Min(samples, mData.Length - mDataPos);
            if (avaliable > 0) {
                for (int i = offset; i < offset + avaliable; i++)
                    dest[i] += mData[mDataPos++];
            }
            // This returns false once the patch is exhausted; further calls then mix nothing.
            return mDataPos < mData.Length;
        }

        #region Data
        private int mDataPos;
        private readonly int[] mData;
        #endregion
    }
}
