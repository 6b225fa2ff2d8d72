/*
 * Converts planar YUV 4:2:0 images to 24-bit pixels using integer lookup tables. The static
 * constructor builds the tables before any conversion runs. Convert2Rgb walks two output rows and
 * two columns at a time and shares one chroma pair across each 2x2 block. SdlPut24 scales each 8.8
 * fixed-point sum down to a byte and clamps it.
 */
using System;

namespace ThumbnailExtractor
{
    static class Convert
    {
        static Convert()
        {
            Initlize_Lookup_Table(COLOR_TABLE_LENGTH_YUV);
        }

        /// <summary>
        /// Per-level contributions indexed by a byte sample and scaled by 256. Convert2Rgb adds one
        /// luma term to the chroma terms, and SdlPut24 shifts the sum right by 8.
        /// </summary>
        private static Int32[] cy;
        private static Int32[] cub;
        private static Int32[] cug;
        private static Int32[] cvg;
        private static Int32[] cvr;
        // generate color conversion lookup table
        private static void Initlize_Lookup_Table(int nMaxLinetablesize)
        {
            int i;

            cy = new Int32[nMaxLinetablesize];
            cub = new Int32[nMaxLinetablesize];
            cug = new Int32[nMaxLinetablesize];
            cvg = new Int32[nMaxLinetablesize];
            cvr = new Int32[nMaxLinetablesize];
            // Inputs below 16 take the value computed for 16, and inputs above 240 take the value
            // for 240. The loop runs upward, so entry 240 is already filled when 241 to 255 copy
            // it.
            for (i = 0; i < 256; ++i)
            {
                if (i >= 16)
                {
                    if (i > 240)
                    {
                        // The value is 298 * 224, which is 66752.
                        cy[i] = cy[240];
                    }
                    else
                    {
                        cy[i] = (298 * (i - 16));
                    }
                }
                else
                {
                    cy[i] = (0);
                }
                if ((i >= 16) && (i <= 240))
                {
                    cub[i] = (408 * (i - 128));
                    cvg[i] = (-100 * (i - 128));
                    cug[i] = (-208 * (i - 128));
                    cvr[i] = (517 * (i - 128));
                }
                else if (i < 16)
                {
                    // These constants equal the in-range formulas evaluated at 16, where i - 128
                    // is -112. For example, 408 * -112 gives -45696.
                    cub[i] = (-45696);
                    cvg[i] = (11200);
                    cug[i] = (23296);
                    cvr[i] = (-57904);
                }
                else
                {
                    cub[i] = (cub[240]);
                    cvg[i] = (cvg[240]);
                    cug[i] = (cug[240]);
                    cvr[i] = (cvr[240]);
                }
            }
        }

        /// <summary>
        /// Writes one byte at pixelIndex from an 8.8 fixed-point value.
        /// </summary>
        static private unsafe void SdlPut24(byte* pBits, int rgbcolor, int pixelIndex)
        {
            uint ucolor;

            ucolor = (uint)rgbcolor;

            // Sums from 0 to 65535 map directly to 0 to 255 through the high byte.
            if (ucolor < 65536)
            {/* the color component is valid, normal color */
                pBits[pixelIndex] = (byte)(ucolor >> 8);
            }
            else
            {            /* the color component is out of range, saturate */
                // Values outside that range saturate. A small negative sum such as -100 is
                // 0xFFFFFF9C, whose top byte 0xFF XOR 0xFF gives 0. An overflow such as 70000 is
                // 0x00011170, whose top byte 0 XOR 0xFF gives 255.
                pBits[pixelIndex] = (byte)(((ucolor >> 24) ^ (0xff)));
            }
        }

        public const int COLOR_TABLE_LENGTH_YUV = 256;
        public static unsafe void Convert2Rgb(byte* py, int ystride, byte* pu, byte* pv, int uvstride,
                    byte* pBits, int width, int height, int bufferstride)
        {
            int colorB, colorG, colorR, luma;
            int columnEven, rowEven;

            int bufferIncrement;

            // After a row pair, pBits sits width*3 bytes into the first row, so this increment
            // moves it to the start of the row two below. For example, width 100 with stride 300
            // gives 600 - 300 = 300.
            bufferIncrement = 2 * bufferstride - width * 3;

            // A negative height reads the source from its last row upward by starting at the final
            // Y and chroma rows and negating both strides. Output is still written top to bottom.
            if (height < 0)
            {
                height = -height;
                py = py + (height - 1) * ystride;
                pu = pu + ((height + 1) / 2 - 1) * uvstride;
                pv = pv + ((height + 1) / 2 - 1) * uvstride;
                ystride = -ystride;
                uvstride = -uvstride;
            }

            // Each pass consumes two Y rows and one chroma row, which is why U and V advance by
            // only one stride.
            for (rowEven = 0; rowEven < height; rowEven += 2)
            {

                byte* py_1line0, py_1line1;
                byte* pu_line;
                byte* pv_line;
                byte* pbuf_line1;

                py_1line0 = py;
                py_1line1 = py + ystride;
                pu_line = pu;
                pv_line = pv;

                pbuf_line1 = pBits + bufferstride;
                for (columnEven = 0; columnEven < width; columnEven += 2)
                {
                    // One U and one V sample give the chroma terms for four pixels: two on each of
                    // the two rows.
                    colorB = cub[*pu_line];
                    colorG = cug[*pu_line];
                    pu_line++;
                    colorG += cvg[*pv_line];
                    colorR = cvr[*pv_line];
                    pv_line++;

                    luma = cy[*py_1line0];
                    py_1line0++;

                    /* store the value */
                    SdlPut24(pBits, colorB + luma, 0);
                    SdlPut24(pBits, colorG + luma, 1);
                    SdlPut24(pBits, colorR + luma, 2);

                    luma = cy[*py_1line0];
                    py_1line0++;

                    /* store the value */
                    SdlPut24(pBits, colorB + luma, 3);
                    SdlPut24(pBits, colorG + luma, 4);
                    SdlPut24(pBits, colorR + luma, 5);

                    // With an odd height, the final pass has no second row, so only the first row
                    // is written.
                    if (rowEven < height - 1)
                    {
                        luma = cy[*py_1line1];
                        py_1line1++;

                        /* store the value */
                        SdlPut24(pbuf_line1, colorB + luma, 0);
                        SdlPut24(pbuf_line1, colorG + luma, 1);
                        SdlPut24(pbuf_line1, colorR + luma, 2);

                        luma = cy[*py_1line1];
                        py_1line1++;

                        /* store the value */
                        SdlPut24(pbuf_line1, colorB + luma, 3);
                        SdlPut24(pbuf_line1, colorG + luma, 4);
                        SdlPut24(pbuf_line1, colorR + luma, 5);
                    }
                    // Both output pointers move past the two 3-byte pixels just written.
                    pBits += 6;
                    pbuf_line1 += 6;
                }
                py = py + 2 * ystride;
                pu += uvstride;
                pv += uvstride;
                pBits = pBits + bufferIncrement;

            }
        }
    }
}
