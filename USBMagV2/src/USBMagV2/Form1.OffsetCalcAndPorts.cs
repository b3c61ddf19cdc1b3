/*
 * Estimates a sensor offset and a 3x3 scale and alignment matrix from twenty typed three-component
 * readings, taken as ten plus/minus pairs. It inverts that matrix and shows it, and the inverse
 * can be stored on the device over SerialPort1 or toggled on and off there. The same partial class
 * also rewrites FTDI driver latency and buffer settings in the registry for the selected COM
 * ports, refreshing a cached table that GetPortData fills. It also rebuilds the port lists and
 * toggles a data-logging flag. The matrix work is done entirely in btnOCCalc_Click, and its result
 * reaches the device only through the txtOC text boxes that btnOCStoreEEPROM_Click reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace USBMagV2 {
    public partial class Form1 : Form {

        #region Offset Calculation
        /// <summary>
        /// Runs the whole calculation in one pass: read the pairs, gate them, sum them, build and
        /// normalize Hf, log it, invert it, fill the boxes, estimate the corrected angles, then
        /// offer to save the log. When any matrix column has no accepted pair, nothing is computed
        /// and no text box changes.
        /// </summary>
        private void btnOCCalc_Click(object sender, EventArgs e) {
            float fWeighted = 140f;

            //Need at least a triple measurement for orthogonal with 
            //vectors along each axis direction in 1 of 3 orthogonal planes to solve
            //Place data into valid flag format
            VectValid Zp1x = InitOCVect(txtOCXpXHxZup, txtOCXpXHyZup, txtOCXpXHzZup);
            VectValid Zn1x = InitOCVect(txtOCXnXHxZup, txtOCXnXHyZup, txtOCXnXHzZup);
            VectValid Zp1y = InitOCVect(txtOCXpYHxZup, txtOCXpYHyZup, txtOCXpYHzZup);
            VectValid Zn1y = InitOCVect(txtOCXnYHxZup, txtOCXnYHyZup, txtOCXnYHzZup);
            VectValid Zp2x = InitOCVect(txtOCXpXHxZdwn, txtOCXpXHyZdwn, txtOCXpXHzZdwn);
            VectValid Zn2x = InitOCVect(txtOCXnXHxZdwn, txtOCXnXHyZdwn, txtOCXnXHzZdwn);
            VectValid Zp2y = InitOCVect(txtOCXpYHxZdwn, txtOCXpYHyZdwn, txtOCXpYHzZdwn);
            VectValid Zn2y = InitOCVect(txtOCXnYHxZdwn, txtOCXnYHyZdwn, txtOCXnYHzZdwn);
            VectValid Yp1x = InitOCVect(txtOCXpXHxYup, txtOCXpXHyYup, txtOCXpXHzYup);
            VectValid Yn1x = InitOCVect(txtOCXnXHxYup, txtOCXnXHyYup, txtOCXnXHzYup);
            VectValid Yp1z = InitOCVect(txtOCXpYHxYup, txtOCXpYHyYup, txtOCXpYHzYup);
            VectValid Yn1z = InitOCVect(txtOCXnYHxYup, txtOCXnYHyYup, txtOCXnYHzYup);
            VectValid Yp2x = InitOCVect(txtOCXpXHxYdwn, txtOCXpXHyYdwn, txtOCXpXHzYdwn);
            VectValid Yn2x = InitOCVect(txtOCXnXHxYdwn, txtOCXnXHyYdwn, txtOCXnXHzYdwn);
            VectValid Yp2z = InitOCVect(txtOCXpYHxYdwn, txtOCXpYHyYdwn, txtOCXpYHzYdwn);
            VectValid Yn2z = InitOCVect(txtOCXnYHxYdwn, txtOCXnYHyYdwn, txtOCXnYHzYdwn);
            // The X group is read only from the Xdwn boxes, so the X axis contributes one pair to
            // column 2 and one pair to column 1, while Z and Y each contribute two groups.
            VectValid Xp1z = InitOCVect(txtOCZpXHxXdwn, txtOCZpXHyXdwn, txtOCZpXHzXdwn);
            VectValid Xn1z = InitOCVect(txtOCZnXHxXdwn, txtOCZnXHyXdwn, txtOCZnXHzXdwn);
            VectValid Xp1y = InitOCVect(txtOCZpYHxXdwn, txtOCZpYHyXdwn, txtOCZpYHzXdwn);
            VectValid Xn1y = InitOCVect(txtOCZnYHxXdwn, txtOCZnYHyXdwn, txtOCZnYHzXdwn);


            //Require both + and -  magnitudes to be within limits on each axis
            //before inserting into matrix calcs
            {
                // After this block each vector's three flags are equal, and both members of a pair
                // share them. A pair is therefore wholly in or wholly out, and the summing code
                // below needs to test only the plus vector's bx. Example: if only Zn1x.bz is
                // false, all six flags of Zp1x and Zn1x become false and that pair adds nothing.
                bool bPass;
                //Z Axis 1 Valid Tests
                bPass = Zp1x.bx && Zp1x.by && Zp1x.bz && Zn1x.bx && Zn1x.by && Zn1x.bz;
                Zp1x.bx = bPass; Zp1x.by = bPass; Zp1x.bz = bPass;
                Zn1x.bx = bPass; Zn1x.by = bPass; Zn1x.bz = bPass;
                bPass = Zp1y.bx && Zp1y.by && Zp1y.bz && Zn1y.bx && Zn1y.by && Zn1y.bz;
                Zp1y.bx = bPass; Zp1y.by = bPass; Zp1y.bz = bPass;
                Zn1y.bx = bPass; Zn1y.by = bPass; Zn1y.bz = bPass;

                //Z Axis 2 Valid Test
                bPass = Zp2x.bx && Zp2x.by && Zp2x.bz && Zn2x.bx && Zn2x.by && Zn2x.bz;
                Zp2x.bx = bPass; Zp2x.by = bPass; Zp2x.bz = bPass;
                Zn2x.bx = bPass; Zn2x.by = bPass; Zn2x.bz = bPass;
                bPass = Zp2y.bx && Zp2y.by && Zp2y.bz && Zn2y.bx && Zn2y.by && Zn2y.bz;
                Zp2y.bx = bPass; Zp2y.by = bPass; Zp2y.bz = bPass;
                Zn2y.bx = bPass; Zn2y.by = bPass; Zn2y.bz = bPass;

                //Y Axis 1 Valid Test
                bPass = Yp1x.bx && Yp1x.by && Yp1x.bz && Yn1x.bx && Yn1x.by && Yn1x.bz;
                Yp1x.bx = bPass; Yp1x.by = bPass; Yp1x.bz = bPass;
                Yn1x.bx = bPass; Yn1x.by = bPass; Yn1x.bz = bPass;
                bPass = Yp1z.bx && Yp1z.by && Yp1z.bz && Yn1z.bx && Yn1z.by && Yn1z.bz;
                Yp1z.bx = bPass; Yp1z.by = bPass; Yp1z.bz = bPass;
                Yn1z.bx = bPass; Yn1z.by = bPass; Yn1z.bz = bPass;

                //Y Axis 2 Valid Test
                bPass = Yp2x.bx && Yp2x.by && Yp2x.bz && Yn2x.bx && Yn2x.by && Yn2x.bz;
                Yp2x.bx = bPass; Yp2x.by = bPass; Yp2x.bz = bPass;
                Yn2x.bx = bPass; Yn2x.by = bPass; Yn2x.bz = bPass;
                bPass = Yp2z.bx && Yp2z.by && Yp2z.bz && Yn2z.bx && Yn2z.by && Yn2z.bz;
                Yp2z.bx = bPass; Yp2z.by = bPass; Yp2z.bz = bPass;
                Yn2z.bx = bPass; Yn2z.by = bPass; Yn2z.bz = bPass;

                //X Axis 1 Valid Test
                bPass = Xp1z.bx && Xp1z.by && Xp1z.bz && Xn1z.bx && Xn1z.by && Xn1z.bz;
                Xp1z.bx = bPass; Xp1z.by = bPass; Xp1z.bz = bPass;
                Xn1z.bx = bPass; Xn1z.by = bPass; Xn1z.bz = bPass;
                bPass = Xp1y.bx && Xp1y.by && Xp1y.bz && Xn1y.bx && Xn1y.by && Xn1y.bz;
                Xp1y.bx = bPass; Xp1y.by = bPass; Xp1y.bz = bPass;
                Xn1y.bx = bPass; Xn1y.by = bPass; Xn1y.bz = bPass;
            }


            //Variables for submatrix calculations
            //wp:  number of + and - measurements summed for the offset
            //wm0-2:  number of measurements summed into H columns 0-2
            //xp, yp, zp:  sums of + and - measurements (offset)
            //xm0-2, ym0-2, zm0-2:  differences of + and - measurements for H columns 0-2
            float wp = 0.0F;
            float wm0 = 0.0F;
            float wm1 = 0.0F;
            float wm2 = 0.0F;
            float xp = 0.0F;
            float yp = 0.0F;
            float zp = 0.0F;
            float xm0 = 0.0F;
            float ym0 = 0.0F;
            float zm0 = 0.0F;
            float xm1 = 0.0F;
            float ym1 = 0.0F;
            float zm1 = 0.0F;
            float xm2 = 0.0F;
            float ym2 = 0.0F;
            float zm2 = 0.0F;

            //Z Axis 1
            if (Zp1x.bx) {
                // For opposite orientations the field terms cancel in plus+minus, leaving about
                // twice the offset, while in plus−minus the offset cancels, leaving about twice
                // the field along this axis. Sample data: 135.803 + (−134.415) = 1.388 goes into
                // xp, and 135.803 − (−134.415) = 270.218 goes into xm0. Each pair adds 2 to both
                // weights, so dividing by the weight later gives half-sums per reading.
                xp = xp + Zp1x.x + Zn1x.x;
                yp = yp + Zp1x.y + Zn1x.y;
                zp = zp + Zp1x.z + Zn1x.z;
                wp = wp + 2.0F;
                xm0 = xm0 + Zp1x.x - Zn1x.x;
                ym0 = ym0 + Zp1x.y - Zn1x.y;
                zm0 = zm0 + Zp1x.z - Zn1x.z;
                wm0 = wm0 + 2.0F;
            }

            if (Zp1y.bx) {
                xp = xp + Zp1y.x + Zn1y.x;
                yp = yp + Zp1y.y + Zn1y.y;
                zp = zp + Zp1y.z + Zn1y.z;
                wp = wp + 2.0F;
                // This pair is differenced minus-first, so the y column gets a positive
                // contribution. Sample: −(−136.349) + 134.816 = 271.165 into ym1.
                xm1 = xm1 - Zp1y.x + Zn1y.x;
                ym1 = ym1 - Zp1y.y + Zn1y.y;
                zm1 = zm1 - Zp1y.z + Zn1y.z;
                wm1 = wm1 + 2.0F;
            }

            //Z  Axis 2
            if (Zp2x.bx) {
                xp = xp + Zp2x.x + Zn2x.x;
                yp = yp + Zp2x.y + Zn2x.y;
                zp = zp + Zp2x.z + Zn2x.z;
                wp = wp + 2.0F;
                xm0 = xm0 + Zp2x.x - Zn2x.x;
                ym0 = ym0 + Zp2x.y - Zn2x.y;
                zm0 = zm0 + Zp2x.z - Zn2x.z;
                wm0 = wm0 + 2.0F;
            }

            if (Zp2y.bx) {
                xp = xp + Zp2y.x + Zn2y.x;
                yp = yp + Zp2y.y + Zn2y.y;
                zp = zp + Zp2y.z + Zn2y.z;
                wp = wp + 2.0F;
                // Here the plus reading comes first, and with the sample data (133.657 −
                // (−135.097) = 268.754) it also adds positively to ym1. This shows that the sign
                // chosen for each pair lines up all contributions to a column before they are
                // summed.
                xm1 = xm1 + Zp2y.x - Zn2y.x;
                ym1 = ym1 + Zp2y.y - Zn2y.y;
                zm1 = zm1 + Zp2y.z - Zn2y.z;
                wm1 = wm1 + 2.0F;
            }
            //Y Axis 1
            if (Yp1x.bx) {
                xp = xp + Yp1x.x + Yn1x.x;
                yp = yp + Yp1x.y + Yn1x.y;
                zp = zp + Yp1x.z + Yn1x.z;
                wp = wp + 2.0F;
                xm0 = xm0 + Yp1x.x - Yn1x.x;
                ym0 = ym0 + Yp1x.y - Yn1x.y;
                zm0 = zm0 + Yp1x.z - Yn1x.z;
                wm0 = wm0 + 2.0F;
            }

            if (Yp1z.bx) {
                xp = xp + Yp1z.x + Yn1z.x;
                yp = yp + Yp1z.y + Yn1z.y;
                zp = zp + Yp1z.z + Yn1z.z;
                wp = wp + 2.0F;
                // Column 2 takes plus−minus from this group. Sample: 134.606 − (−133.9611) =
                // 268.5671 on z.
                xm2 = xm2 + Yp1z.x - Yn1z.x;
                ym2 = ym2 + Yp1z.y - Yn1z.y;
                zm2 = zm2 + Yp1z.z - Yn1z.z;
                wm2 = wm2 + 2.0F;
            }

            //Y Axis 2
            if (Yp2x.bx) {
                xp = xp + Yp2x.x + Yn2x.x;
                yp = yp + Yp2x.y + Yn2x.y;
                zp = zp + Yp2x.z + Yn2x.z;
                wp = wp + 2.0F;
                xm0 = xm0 + Yp2x.x - Yn2x.x;
                ym0 = ym0 + Yp2x.y - Yn2x.y;
                zm0 = zm0 + Yp2x.z - Yn2x.z;
                wm0 = wm0 + 2.0F;
            }

            if (Yp2z.bx) {
                xp = xp + Yp2z.x + Yn2z.x;
                yp = yp + Yp2z.y + Yn2z.y;
                zp = zp + Yp2z.z + Yn2z.z;
                wp = wp + 2.0F;
                // Reversed difference for this group. Sample: −(−135.079) + 134.359 = 269.438 on
                // z, which again adds positively to zm2.
                xm2 = xm2 - Yp2z.x + Yn2z.x;
                ym2 = ym2 - Yp2z.y + Yn2z.y;
                zm2 = zm2 - Yp2z.z + Yn2z.z;
                wm2 = wm2 + 2.0F;
            }

            //X Axis 1
            if (Xp1z.bx) {
                xp = xp + Xp1z.x + Xn1z.x;
                yp = yp + Xp1z.y + Xn1z.y;
                zp = zp + Xp1z.z + Xn1z.z;
                wp = wp + 2.0F;
                // The X group feeds column 2 plus-first and, in the next block, column 1
                // minus-first. Sample for the latter: −(−135.097) + 133.847 = 268.944 on y.
                xm2 = xm2 + Xp1z.x - Xn1z.x;
                ym2 = ym2 + Xp1z.y - Xn1z.y;
                zm2 = zm2 + Xp1z.z - Xn1z.z;
                wm2 = wm2 + 2.0F;
            }

            if (Xp1y.bx) {
                xp = xp + Xp1y.x + Xn1y.x;
                yp = yp + Xp1y.y + Xn1y.y;
                zp = zp + Xp1y.z + Xn1y.z;
                wp = wp + 2.0F;
                xm1 = xm1 - Xp1y.x + Xn1y.x;
                ym1 = ym1 - Xp1y.y + Xn1y.y;
                zm1 = zm1 - Xp1y.z + Xn1y.z;
                wm1 = wm1 + 2.0F;
            }
            //Valid data present for the offset and for each matrix column
            if (wp > 0.0F && wm0 > 0.0F && wm1 > 0.0F && wm2 > 0.0F) {
                // Offset estimate: the mean of all accepted readings. With only the first Z pair
                // accepted, kxp = 1.388 / 2 = 0.694.
                float kxp = xp / wp;
                float kyp = yp / wp;
                float kzp = zp / wp;
                float[,] Hf = new float[3, 3];
                // Column index is the axis the pairs were differenced along (0, 1, 2), and row
                // index is the sensor component. Each entry is the mean half-difference with the
                // offset added back. With only the first Z pair, Hf[0,0] = 270.218 / 2 + 0.694 =
                // 135.803, which equals that plus reading's x value.
                Hf[0, 0] = xm0 / wm0 + kxp;
                Hf[1, 0] = ym0 / wm0 + kyp;
                Hf[2, 0] = zm0 / wm0 + kzp;
                Hf[0, 1] = xm1 / wm1 + kxp;
                Hf[1, 1] = ym1 / wm1 + kyp;
                Hf[2, 1] = zm1 / wm1 + kzp;
                Hf[0, 2] = xm2 / wm2 + kxp;
                Hf[1, 2] = ym2 / wm2 + kyp;
                Hf[2, 2] = zm2 / wm2 + kzp;
                //Determine rss magnitude of matrix, normalize and unity weight
                fWeighted = (float)Math.Sqrt(Hf[0, 0] * Hf[0, 0] + Hf[0, 1] * Hf[0, 1] + Hf[0, 2] * Hf[0, 2]);
                fWeighted = fWeighted + (float)Math.Sqrt((Hf[1, 0] * Hf[1, 0] + Hf[1, 1] * Hf[1, 1] + Hf[1, 2] * Hf[1, 2]));
                fWeighted = fWeighted + (float)Math.Sqrt((Hf[2, 0] * Hf[2, 0] + Hf[2, 1] * Hf[2, 1] + Hf[2, 2] * Hf[2, 2]));
                fWeighted = fWeighted + (float)Math.Sqrt((Hf[0, 0] * Hf[0, 0] + Hf[1, 0] * Hf[1, 0] + Hf[2, 0] * Hf[2, 0]));
                fWeighted = fWeighted + (float)Math.Sqrt((Hf[0, 1] * Hf[0, 1] + Hf[1, 1] * Hf[1, 1] + Hf[2, 1] * Hf[2, 1]));
                fWeighted = fWeighted + (float)Math.Sqrt((Hf[0, 2] * Hf[0, 2] + Hf[1, 2] * Hf[1, 2] + Hf[2, 2] * Hf[2, 2]));
                fWeighted = fWeighted / 6.0f;

                // After division the entries are near unit size. The Math.Acos calls below return
                // NaN for any entry outside [−1, 1].
                for (int iX = 0; iX < 3; iX++) {
                    for (int iY = 0; iY < 3; iY++) {
                        Hf[iX, iY] = Hf[iX, iY] / fWeighted;
                    }
                }

                //Logging
                //Log matrix
                string stDisp = "Hcal = " + fWeighted.ToString() + "\r\n";
                stDisp = stDisp + "Hoff = " + kxp.ToString() + ", " + kyp.ToString() + ", " + kzp.ToString() + "\r\n";
                stDisp = stDisp + "\r\nForward Matrix\r\n";
                // Each matrix entry passes through SetStrLen with width 7. The same width is used
                // for the text boxes that later feed the EEPROM writes.
                stDisp = stDisp + SetStrLen(Hf[0, 0].ToString(), 7) + "  " + SetStrLen(Hf[0, 1].ToString(), 7) + "  " + SetStrLen(Hf[0, 2].ToString(), 7) + "\r\n";
                stDisp = stDisp + SetStrLen(Hf[1, 0].ToString(), 7) + "  " + SetStrLen(Hf[1, 1].ToString(), 7) + "  " + SetStrLen(Hf[1, 2].ToString(), 7) + "\r\n";
                stDisp = stDisp + SetStrLen(Hf[2, 0].ToString(), 7) + "  " + SetStrLen(Hf[2, 1].ToString(), 7) + "  " + SetStrLen(Hf[2, 2].ToString(), 7) + "\r\n";
                //Single axis misalignments
                float fThetaX_u = 57.295776f * (float)Math.Atan2(Hf[0, 1], Hf[0, 0]); //theta = atan(Hxy/Hxx)
                float fThetaY_u = 57.295776f * (float)Math.Atan2(Hf[1, 1], Hf[1, 0]); //theta = atan(Hyy/Hyx)
                float fThetaZ_u = 57.295776f * (float)Math.Atan2(Hf[2, 1], Hf[2, 0]); //theta = atan(Hzy/Hzx)
                float fPhiX_u = 57.295776f * (float)Math.Acos(Hf[0, 2]); //phi=acos(Hxz)
                float fPhiY_u = 57.295776f * (float)Math.Acos(Hf[1, 2]); //phi=acos(Hyz)
                float fPhiZ_u = 57.295776f * (float)Math.Acos(Hf[2, 2]); //phi=acos(Hzz)
                stDisp += "\r\nUncorrected alignment error\r\n";
                stDisp = stDisp + "thetaX = " + SetStrLen(fThetaX_u.ToString(), 7) + "  phiX = " + SetStrLen(fPhiX_u.ToString(), 7) + "\r\n";
                stDisp = stDisp + "thetaY = " + SetStrLen(fThetaY_u.ToString(), 7) + "  phiY = " + SetStrLen(fPhiY_u.ToString(), 7) + "\r\n";
                stDisp = stDisp + "thetaZ = " + SetStrLen(fThetaZ_u.ToString(), 7) + "  phiZ = " + SetStrLen(fPhiZ_u.ToString(), 7) + "\r\n";
                //Invert Matrix to obtain correction
                float fDet;
                // Determinant by the rule of Sarrus. "+ -Hf" is the same as a subtraction. A zero
                // determinant raises no exception in float division; it turns the inverse entries
                // into infinities or NaN.
                fDet = Hf[0, 0] * Hf[1, 1] * Hf[2, 2]
                     + Hf[1, 0] * Hf[2, 1] * Hf[0, 2]
                     + Hf[2, 0] * Hf[0, 1] * Hf[1, 2]
                     + -Hf[0, 0] * Hf[2, 1] * Hf[1, 2]
                     - Hf[2, 0] * Hf[1, 1] * Hf[0, 2]
                     - Hf[1, 0] * Hf[0, 1] * Hf[2, 2];

                // Inverse as adjugate over determinant: iHf[r,c] is the cofactor of Hf[c,r]
                // divided by fDet. For the identity every off-diagonal cofactor is 0 and every
                // diagonal one is 1, so iHf is the identity.
                float[,] iHf = new float[3, 3];
                iHf[0, 0] = (Hf[1, 1] * Hf[2, 2] - Hf[1, 2] * Hf[2, 1]) / fDet;
                iHf[0, 1] = (Hf[0, 2] * Hf[2, 1] - Hf[0, 1] * Hf[2, 2]) / fDet;
                iHf[0, 2] = (Hf[0, 1] * Hf[1, 2] - Hf[0, 2] * Hf[1, 1]) / fDet;
                iHf[1, 0] = (Hf[1, 2] * Hf[2, 0] - Hf[1, 0] * Hf[2, 2]) / fDet;
                iHf[1, 1] = (Hf[0, 0] * Hf[2, 2] - Hf[0, 2] * Hf[2, 0]) / fDet;
                iHf[1, 2] = (Hf[0, 2] * Hf[1, 0] - Hf[0, 0] * Hf[1, 2]) / fDet;
                iHf[2, 0] = (Hf[1, 0] * Hf[2, 1] - Hf[1, 1] * Hf[2, 0]) / fDet;
                iHf[2, 1] = (Hf[0, 1] * Hf[2, 0] - Hf[0, 0] * Hf[2, 1]) / fDet;
                iHf[2, 2] = (Hf[0, 0] * Hf[1, 1] - Hf[0, 1] * Hf[1, 0]) / fDet;

                stDisp += "\r\n";
                stDisp += "Inverse Matrix\r\n";
                stDisp = stDisp + SetStrLen(iHf[0, 0].ToString(), 7) + "  " + SetStrLen(iHf[0, 1].ToString(), 7) + "  " + SetStrLen(iHf[0, 2].ToString(), 7) + "\r\n";
                stDisp = stDisp + SetStrLen(iHf[1, 0].ToString(), 7) + "  " + SetStrLen(iHf[1, 1].ToString(), 7) + "  " + SetStrLen(iHf[1, 2].ToString(), 7) + "\r\n";
                stDisp = stDisp + SetStrLen(iHf[2, 0].ToString(), 7) + "  " + SetStrLen(iHf[2, 1].ToString(), 7) + "  " + SetStrLen(iHf[2, 2].ToString(), 7) + "\r\n";


                //Send Inverse Matrix values to normal surface textboxes for optional manual storage
                txtOCXX.Text = SetStrLen(iHf[0, 0].ToString(), 7);
                txtOCXY.Text = SetStrLen(iHf[0, 1].ToString(), 7);
                txtOCXZ.Text = SetStrLen(iHf[0, 2].ToString(), 7);
                txtOCYX.Text = SetStrLen(iHf[1, 0].ToString(), 7);
                txtOCYY.Text = SetStrLen(iHf[1, 1].ToString(), 7);
                txtOCYZ.Text = SetStrLen(iHf[1, 2].ToString(), 7);
                txtOCZX.Text = SetStrLen(iHf[2, 0].ToString(), 7);
                txtOCZY.Text = SetStrLen(iHf[2, 1].ToString(), 7);
                txtOCZZ.Text = SetStrLen(iHf[2, 2].ToString(), 7);

                //Determine corrected axis vectors
                float fXx;
                // Corrected axis vectors are built by applying iHf to raw pair differences: the
                // first Z-group x pair gives fX*, its y pair (minus-first, as in the summing)
                // gives fY*, and the X-group z pair gives fZ*. Differencing already cancels the
                // offset, so it is not subtracted. The names are by component, so fYx is the x
                // component of the y-pair vector.
                float fYx = iHf[0, 0] * (-Zp1y.x + Zn1y.x) + iHf[0, 1] * (-Zp1y.y + Zn1y.y) + iHf[0, 2] * (-Zp1y.z + Zn1y.z);
                fXx = iHf[0, 0] * (Zp1x.x - Zn1x.x) + iHf[0, 1] * (Zp1x.y - Zn1x.y) + iHf[0, 2] * (Zp1x.z - Zn1x.z);

                float fXy;
                float fYy = iHf[1, 0] * (-Zp1y.x + Zn1y.x) + iHf[1, 1] * (-Zp1y.y + Zn1y.y) + iHf[1, 2] * (-Zp1y.z + Zn1y.z);
                fXy = iHf[1, 0] * (Zp1x.x - Zn1x.x) + iHf[1, 1] * (Zp1x.y - Zn1x.y) + iHf[1, 2] * (Zp1x.z - Zn1x.z);

                float fXz;
                float fYz = iHf[2, 0] * (-Zp1y.x + Zn1y.x) + iHf[2, 1] * (-Zp1y.y + Zn1y.y) + iHf[2, 2] * (-Zp1y.z + Zn1y.z);
                fXz = iHf[2, 0] * (Zp1x.x - Zn1x.x) + iHf[2, 1] * (Zp1x.y - Zn1x.y) + iHf[2, 2] * (Zp1x.z - Zn1x.z);

                float fZx = iHf[0, 0] * (Xp1z.x - Xn1z.x) + iHf[0, 1] * (Xp1z.y - Xn1z.y) + iHf[0, 2] * (Xp1z.z - Xn1z.z);
                float fZy = iHf[1, 0] * (Xp1z.x - Xn1z.x) + iHf[1, 1] * (Xp1z.y - Xn1z.y) + iHf[1, 2] * (Xp1z.z - Xn1z.z);
                float fZz = iHf[2, 0] * (Xp1z.x - Xn1z.x) + iHf[2, 1] * (Xp1z.y - Xn1z.y) + iHf[2, 2] * (Xp1z.z - Xn1z.z);
                // Only the z-pair vector is normalized, because the phi angles below need a unit
                // vector for Math.Acos. The theta angles use Atan2, where a common scale cancels.
                float fLm = (float)Math.Sqrt(fZx * fZx + fZy * fZy + fZz * fZz);

                stDisp += "\r\nCorrected alignment error estimate\r\n";
                // The corrected theta for each component row is the angle between the y-pair and
                // x-pair vectors' entries in that row. This mirrors the uncorrected theta, which
                // used Hf columns 1 and 0.
                fThetaX_u = 57.295776f * (float)Math.Atan2(fYx, fXx);
                fThetaY_u = 57.295776f * (float)Math.Atan2(fYy, fXy);
                fThetaZ_u = 57.295776f * (float)Math.Atan2(fYz, fXz);
                fPhiX_u = 57.295776f * (float)Math.Acos(fZx / fLm);
                fPhiY_u = 57.295776f * (float)Math.Acos(fZy / fLm);
                fPhiZ_u = 57.295776f * (float)Math.Acos(fZz / fLm);
                stDisp = stDisp + "thetaX = " + SetStrLen(fThetaX_u.ToString(), 7) + "  phiX = " + SetStrLen(fPhiX_u.ToString(), 7) + "\r\n";
                stDisp = stDisp + "thetaY = " + SetStrLen(fThetaY_u.ToString(), 7) + "  phiY = " + SetStrLen(fPhiY_u.ToString(), 7) + "\r\n";
                stDisp = stDisp + "thetaZ = " + SetStrLen(fThetaZ_u.ToString(), 7) + "  phiZ = " + SetStrLen(fPhiZ_u.ToString(), 7) + "\r\n";

                // The full result text is the message body, and Yes leads to a save dialog. Any
                // exception from the dialog or the write ends in the same generic error message,
                // and the computed boxes stay filled either way.
                if (MessageBox.Show(stDisp, "Save Log file?", MessageBoxButtons.YesNo) == DialogResult.Yes) {

                    try  //Log Results
                    {
                        SaveFileDialog LogFile = new SaveFileDialog();
                        LogFile.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                        LogFile.RestoreDirectory = true;
                        if (LogFile.ShowDialog() == DialogResult.OK) {
                            File.WriteAllText(LogFile.FileName, stDisp);
                        }
                    } catch {
                        MessageBox.Show("Error saving log file!");
                    }
                }

            } else {
                // Reached when some column weight stayed zero, meaning no accepted pair along that
                // axis.
                MessageBox.Show("Please repeat the measurement.\r\nInsufficient valid data to perform offset calculation.");
            }
        }

        /// <summary>
        /// Fills the boxes of all twenty readings (ten pairs) with a fixed sample set, so the calculation can
        /// run without a device.
        /// </summary>
        private void btnGenData_Click(object sender, EventArgs e) {
            //Generate test data using the flatfield offset values (including sensor offset)

            txtOCXpXHxZup.Text = "135.803"; txtOCXpXHyZup.Text = "2.90338"; txtOCXpXHzZup.Text = "-6.128619";
            txtOCXnXHxZup.Text = "-134.415"; txtOCXnXHyZup.Text = "-3.52813"; txtOCXnXHzZup.Text = "10.5306";
            txtOCXpYHxZup.Text = "0.57446"; txtOCXpYHyZup.Text = "-136.349"; txtOCXpYHzZup.Text = "3.839478";
            txtOCXnYHxZup.Text = "2.00578"; txtOCXnYHyZup.Text = "134.816"; txtOCXnYHzZup.Text = "0.763576";
            txtOCXpXHxZdwn.Text = "134.351"; txtOCXpXHyZdwn.Text = "-2.56055"; txtOCXpXHzZdwn.Text = "-8.56564";
            txtOCXnXHxZdwn.Text = "-133.9"; txtOCXnXHyZdwn.Text = "0.7216021"; txtOCXnXHzZdwn.Text = "4.62858";
            txtOCXpYHxZdwn.Text = "7.61424"; txtOCXpYHyZdwn.Text = "133.657"; txtOCXpYHzZdwn.Text = "-3.72968";
            txtOCXnYHxZdwn.Text = "-5.57419"; txtOCXnYHyZdwn.Text = "-135.097"; txtOCXnYHzZdwn.Text = "-0.05510899";
            txtOCXpXHxYup.Text = "136.09"; txtOCXpXHyYup.Text = "2.97926"; txtOCXpXHzYup.Text = "-11.0026";
            txtOCXnXHxYup.Text = "-135.066"; txtOCXnXHyYup.Text = "-0.113166"; txtOCXnXHzYup.Text = "10.664";
            txtOCXpYHxYup.Text = "5.12587"; txtOCXpYHyYup.Text = "-9.9408"; txtOCXpYHzYup.Text = "134.606";
            txtOCXnYHxYup.Text = "4.593744"; txtOCXnYHyYup.Text = "12.41222"; txtOCXnYHzYup.Text = "-133.9611";
            txtOCXpXHxYdwn.Text = "137.163"; txtOCXpXHyYdwn.Text = "-0.644382"; txtOCXpXHzYdwn.Text = "-3.46312";
            txtOCXnXHxYdwn.Text = "-135.448"; txtOCXnXHyYdwn.Text = "-5.55815"; txtOCXnXHzYdwn.Text = "4.43818";
            txtOCXpYHxYdwn.Text = "1.33588"; txtOCXpYHyYdwn.Text = "11.251"; txtOCXpYHzYdwn.Text = "-135.079";
            txtOCXnYHxYdwn.Text = "-0.63571"; txtOCXnYHyYdwn.Text = "-17.321"; txtOCXnYHzYdwn.Text = "134.359";
            txtOCZpXHxXdwn.Text = "-0.329446"; txtOCZpXHyXdwn.Text = "-11.591"; txtOCZpXHzXdwn.Text = "136.174";
            txtOCZnXHxXdwn.Text = "-3.83232"; txtOCZnXHyXdwn.Text = "9.809151"; txtOCZnXHzXdwn.Text = "-135.459";
            txtOCZpYHxXdwn.Text = "-4.99996"; txtOCZpYHyXdwn.Text = "-135.097"; txtOCZpYHzXdwn.Text = "-10.5459";
            txtOCZnYHxXdwn.Text = "1.04876"; txtOCZnYHyXdwn.Text = "133.847"; txtOCZnYHzXdwn.Text = "10.9308";
        }

        /// <summary>
        /// Sends "OV 1" up to 20 times, waiting 100 ms before each read, and appends every reply to
        /// strTemp. A confirmation split across two reads is still found. Exceptions from a closed
        /// or failing port are swallowed, so the loop simply runs out its 20 tries and the status
        /// box turns red.
        /// </summary>
        private void btnOCEnOrtho_Click(object sender, EventArgs e) {

            //Enable Orthogonal Correction
            string strTemp = "";
            int llp = 0;
            while (llp < 20 && !strTemp.Contains("Ortho Enabled")) {
                try { SerialPort1.WriteLine("OV 1"); } catch { }
                try { Waitms(100); strTemp = strTemp + ReadCOMAsync(SerialPort1); } catch { }
                llp = llp + 1;
            }
            // The confirmation text counts even when it came on the last attempt.
            if (strTemp.Contains("Ortho Enabled")) {
                txtOCOrthoStat.BackColor = Color.LightGreen;
            } else {
                txtOCOrthoStat.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Same retry loop with "OV 0". The status box turns Red when "Ortho Disabled" is found,
        /// and LightGreen otherwise.
        /// </summary>
        private void btnOCDisOrtho_Click(object sender, EventArgs e) {
            //Disable Orthogonal Correction
            string strTemp = "";
            int llp = 0;
            while (llp < 20 && !strTemp.Contains("Ortho Disabled")) {
                try { SerialPort1.WriteLine("OV 0"); } catch { }
                try { Waitms(100); strTemp = strTemp + ReadCOMAsync(SerialPort1); } catch { }
                llp = llp + 1;
            }
            if (strTemp.Contains("Ortho Disabled")) {
                txtOCOrthoStat.BackColor = Color.Red;
            } else {
                txtOCOrthoStat.BackColor = Color.LightGreen;
            }
        }

        /// <summary>
        /// The nine inverse-matrix boxes go to consecutive addresses 0x33 through 0x3b in row order
        /// XX, XY, XZ, YX, YY, YZ, ZX, ZY, ZZ. Each write is judged on its own: its box turns
        /// LightGreen when WriteVerifyEEPROM returns true and Red otherwise. A failure does not
        /// stop the later writes.
        /// </summary>
        private void btnOCStoreEEPROM_Click(object sender, EventArgs e) {
            //Write entered values into EEPROM
            if (WriteVerifyEEPROM(SerialPort1, 0x33, txtOCXX.Text)) {
                txtOCXX.BackColor = Color.LightGreen;
            } else {
                txtOCXX.BackColor = Color.Red;
            }
            if (WriteVerifyEEPROM(SerialPort1, 0x34, txtOCXY.Text)) {
                txtOCXY.BackColor = Color.LightGreen;
            } else {
                txtOCXY.BackColor = Color.Red;
            }
            if (WriteVerifyEEPROM(SerialPort1, 0x35, txtOCXZ.Text)) {
                txtOCXZ.BackColor = Color.LightGreen;
            } else {
                txtOCXZ.BackColor = Color.Red;
            }

            if (WriteVerifyEEPROM(SerialPort1, 0x36, txtOCYX.Text)) {
                txtOCYX.BackColor = Color.LightGreen;
            } else {
                txtOCYX.BackColor = Color.Red;
            }
            if (WriteVerifyEEPROM(SerialPort1, 0x37, txtOCYY.Text)) {
                txtOCYY.BackColor = Color.LightGreen;
            } else {
                txtOCYY.BackColor = Color.Red;
            }
            if (WriteVerifyEEPROM(SerialPort1, 0x38, txtOCYZ.Text)) {
                txtOCYZ.BackColor = Color.LightGreen;
            } else {
                txtOCYZ.BackColor = Color.Red;
            }

            if (WriteVerifyEEPROM(SerialPort1, 0x39, txtOCZX.Text)) {
                txtOCZX.BackColor = Color.LightGreen;
            } else {
                txtOCZX.BackColor = Color.Red;
            }
            if (WriteVerifyEEPROM(SerialPort1, 0x3a, txtOCZY.Text)) {
                txtOCZY.BackColor = Color.LightGreen;
            } else {
                txtOCZY.BackColor = Color.Red;
            }
            if (WriteVerifyEEPROM(SerialPort1, 0x3b, txtOCZZ.Text)) {
                txtOCZZ.BackColor = Color.LightGreen;
            } else {
                txtOCZZ.BackColor = Color.Red;
            }
        }
        #endregion


        #region Configuration Tab
        /// <summary>
        /// Nothing happens unless SerialPort1 is open. Each port is closed around its registry
        /// change and reopened after. SerialPort2 is handled only when it is also open, and only
        /// inside this branch.
        /// </summary>
        private void btOptimizePorts_Click(object sender, EventArgs e) {
            //Secondary port is only optimized when it is open
            if (SerialPort1.IsOpen) {

                //pass feedback to text messages
                txtCCReadBuffer.Text = "Attempting to optimize COM Port Driver Settings\r\n";

                //Close Ports before modifying registry
                SerialPort1.Close(); //First Port
                OptimizePort(cboPort1.Text);
                SerialPort1.Open();

                if (SerialPort2.IsOpen) {
                    SerialPort2.Close(); //Second Port.
                    OptimizePort(cboPort2.Text);
                    SerialPort2.Open();
                }
            } else {
                txtCCReadBuffer.Text = "No COM Ports have been selected to be optimized.";
            }

        }
        /// <summary>
        /// Looks up strPort in the cached FTDI port table and rewrites that device's LatencyTimer
        /// and ConfigData buffer bytes in HKLM, then reports the values re-read from the registry.
        /// Messages go to txtCCReadBuffer; no exception escapes the registry write.
        /// </summary>
        private void OptimizePort(string strPort) {
            //optimize both secondary and primary port registry settings
            // Parameters changed in the registry do not update to the corresponding
            //UI (or SerialPort instance) until reselected in GUI.
            int pi;
            int ij;
            bool blSkip = true;
            // Fixed targets: latency 2 and 64-byte buffers. The clamp to 1..16 below leaves these
            // constants unchanged.
            int iLatency = 2;
            int iRecvBuff = 64;
            int iSendBuff = 64;
            if (GetPortData() > 0) {
                pi = 0;
                while (pi < PortCount && blSkip) {
                    //Support Secondary  Ports
                    if (PortNames[pi] == strPort) { blSkip = false; }
                    pi += 1;
                }
                if (!blSkip) //Found USBMag Port
                {
                    pi -= 1;

                    // Only the 0000 instance subkey under the device key is modified, the same one
                    // GetPortData reads.
                    string rk = @"System\CurrentControlSet\Enum\FTDIBUS\" + PortVID[pi] + @"\0000\Device Parameters";

                    //Error check latency and buffers
                    if (iLatency < 1) {
                        iLatency = 1;
                    } else if (iLatency > 16) {
                        iLatency = 16;
                    }
                    // Encodes a size as (size / 64) − 1, per the formula noted below. 64 gives 0
                    // and 128 would give 1.
                    byte bRecvBuff = (byte)((iRecvBuff / 64) - 1);
                    byte bSendBuff = (byte)((iSendBuff / 64) - 1);

                    try {
                        //Optimize Latency Timer
                        RegistryKey DevParams = Registry.LocalMachine.OpenSubKey(rk, true);
                        DevParams.SetValue("LatencyTimer", iLatency, RegistryValueKind.DWord);

                        //Optimize Buffers   BufferSize = (byte(index2) + 1) * 64)
                        //Optimize Send/Transmit Buffers
                        byte[] bNewPC = new byte[64];
                        // Starts from the cached 64-byte ConfigData row so all other bytes are
                        // written back unchanged. Only bytes 2 (receive) and 3 (transmit) are
                        // replaced. The cache is current because GetPortData ran at the start of
                        // this method.
                        for (ij = 0; ij < 64; ij++) { bNewPC[ij] = PortCD[pi, ij]; }
                        //need to include User Settings
                        bNewPC[2] = bRecvBuff;
                        bNewPC[3] = bSendBuff;
                        DevParams.SetValue("ConfigData", bNewPC, RegistryValueKind.Binary);
                        DevParams.Close();

                        //update
                        GetPortData();
                        txtCCReadBuffer.Text += PortNames[pi] + "  LT: " + PortLatency[pi].ToString() + "  RB: " + PortCD[pi, 2];
                        txtCCReadBuffer.Text += "  TB: " + PortCD[pi, 3] + "\r\n";

                        //Changing Registry Latency values do not percolate up to GUI until re-enumeration
                        //    Disconnect / Reconnect Serial Ports.
                        //Changing Buffers under registry settings, don't appear to propagate to GUI.
                        //just need to warn user that changes will take effect next time
                        //.NET SerialPort Objects opened.

                    } catch {
                        txtCCReadBuffer.Text = "Insuffient User Permissions.\r\nRestart the program with Administrator Permissions.\r\n";
                        txtCCReadBuffer.Text += "Alternatively, manually change the port latency to 2, and Transmit/Receive Buffers to 64\r\n";

                    }
                } else {
                    txtCCReadBuffer.Text = strPort + " Not Found\r\n";
                }

            } else {
                txtCCReadBuffer.Text = "No USBMag COM Ports Found\r\n";
            }
        }
        /// <summary>
        /// Caches the port name, latency timer and ConfigData for every subkey of FTDIBUS, treating
        /// each subkey as one port. A missing PortName reads as "COM1" and a missing LatencyTimer
        /// as 16, also when the 0000 key is missing, and a missing ConfigData leaves its row zero.
        /// A missing FTDIBUS key counts as no port. Returns the count and also stores it in
        /// PortCount.
        /// </summary>
        public int GetPortData()
        {
            int PortCount_temp;

            RegistryKey FTDIDev = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Enum\FTDIBUS");
            // A missing FTDIBUS key gives an empty list, a count of 0, and no exception. In that
            // case PortNames, PortLatency and PortCD are not reallocated and keep their previous
            // contents.
            PortVID = FTDIDev?.GetSubKeyNames() ?? new string[0];
            FTDIDev?.Close();
            PortCount_temp = PortVID.Count();
            if (PortCount_temp > 0) {
                PortNames = new string[PortCount_temp];
                PortLatency = new int[PortCount_temp];
                PortCD = new byte[PortCount_temp, 64];

                //Get Port Information from Serial Registry Location
                for (int cbi = 0; cbi < PortCount_temp; cbi++) {
                    // Registry.GetValue needs the hive name in the path, unlike OpenSubKey, which
                    // is already relative to LocalMachine.
                    string rk = "HKEY_LOCAL_MACHINE" +
                            @"\System\CurrentControlSet\Enum\FTDIBUS\" +
                            PortVID[cbi] + @"\0000\Device Parameters";
                    // GetValue gives null, not the default, when the key itself is missing.
                    PortNames[cbi] = (string)Registry.GetValue(rk, "PortName", null) ?? "COM1";
                    // A DWORD value comes back as a boxed int, so the nullable cast either unboxes
                    // it or yields null for the fallback of 16.
                    PortLatency[cbi] = (int?)Registry.GetValue(rk, "LatencyTimer", null) ?? 16;
                    byte[] PortCDt = (byte[])Registry.GetValue(rk, "ConfigData", null) ?? new byte[0];
                    // The row starts as zeros from the allocation, so a ConfigData shorter than 64
                    // bytes leaves its tail zero.
                    for (int ij = 0; ij < PortCDt.Count(); ij++) {
                        PortCD[cbi, ij] = PortCDt[ij];
                    }
                }
            }


            //Apply Values
            PortCount = PortCount_temp;
            return PortCount_temp;
        }
        #endregion

        #region File Tab
        /// <summary>
        /// Rebuilds both port lists and selects the first entry in each. Setting SelectedIndex = 0
        /// on an empty list throws ArgumentOutOfRangeException, which is caught and replaced by the
        /// "No Ports." text.
        /// </summary>
        private void cbFilterPorts_CheckStateChanged(object sender, EventArgs e) {
            //On Event, USBMag Filtered COM Port List Changes, and force 1 USBMag Selection
            ListCOMPorts(cboPort1);
            ListCOMPorts(cboPort2);

            try { cboPort1.SelectedIndex = 0; } catch { cboPort1.Text = "No Ports."; }
            try { cboPort2.SelectedIndex = 0; } catch { cboPort2.Text = "No Ports."; }
        }

        /// <summary>
        /// Toggles bDataLog. Turning it on only records a chosen file name in DataLoggerFileDialog;
        /// per the comment below, the file itself is created when data arrives. Turning it off
        /// leaves the button DarkTurquoise, while a cancelled dialog leaves it Turquoise.
        /// </summary>
        private void btnFileDataLog_Click(object sender, EventArgs e) {
            txtFileResult.Text = "";
            if (bDataLog) {
                bDataLog = false;
                btnFileDataLog.BackColor = Color.DarkTurquoise;
            } else {
                //file created when data is actively received
                //allows user to change file name while datalogger
                //not active
                DataLoggerFileDialog = new SaveFileDialog();
                DataLoggerFileDialog.Title = "Create a file for datalogging";
                // CheckFileExists false lets the user type a new name.
                DataLoggerFileDialog.CheckFileExists = false;
                DataLoggerFileDialog.CheckPathExists = false;
                DataLoggerFileDialog.DefaultExt = "txt";
                DataLoggerFileDialog.Filter = "All files (*.*)|*.*|Text files (*.txt)|*.txt";
                // FilterIndex is 1-based, so 2 preselects the Text files filter.
                DataLoggerFileDialog.FilterIndex = 2;
                DataLoggerFileDialog.RestoreDirectory = true;

                if (DataLoggerFileDialog.ShowDialog() == DialogResult.OK) {
                    bDataLog = true;
                    btnFileDataLog.BackColor = Color.LightGreen;
                    txtFileResult.Text = "Logging File:  " + DataLoggerFileDialog.FileName + "\r\n";
                    txtFileResult.Text += "Created Successfully";
                } else {
                    bDataLog = false;
                    btnFileDataLog.BackColor = Color.Turquoise;
                    txtFileResult.Text = "Data Logging File Operation Aborted";
                }
            }
        }
        #endregion

    }
}
