/*
 * Builds stereoscopic bitmaps from a left image and a right image, and keeps a registration flag
 * along with helpers that store an encrypted license text in isolated storage. The constructor
 * runs CheckLicense, which sets roc before any compImage call, and compImage applies the parallax
 * offsets only while roc is true. compImage works on copies of both inputs. Types up to 14 mix
 * pixels byte by byte in locked buffers and then crop to the output width, while types 15 to 20
 * draw the eyes through Graphics.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Timers;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

using System.Runtime.InteropServices;

namespace stereoToolset
{
    public enum AudioMode
    {
        AudioMode_NoAudio,
        AudioMode_LeftFile,
        AudioMode_RightFile,
        AudioMode_SeperateFile
    }

    public class stereoToolsMain
    {
        /// <summary>
        /// compImage reads this field directly; while it is false, both eye offsets stay zero, so
        /// parallax and camAlign have no effect.
        /// </summary>
        private bool roc; //registration status

        /// <summary>
        /// Public read view of roc; only this class can set it, as CheckLicense does.
        /// </summary>
        public bool cor
        {
            get { return roc; }
            private set { roc = value; }
        }
        
        /// <summary>
        /// WriteLicense creates or overwrites this name in isoStore, and Findlicense searches for
        /// the same name.
        /// </summary>
        private const string //filename to write the license
        ISOLATED_FILE_NAME = "S3DLIC.txt";

        /// <summary>
        /// Field initializers run before the constructor body, so the store is opened on every
        /// construction. The Assembly and Machine scopes give one store per assembly that all users
        /// of the machine share.
        /// </summary>
        IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(
            IsolatedStorageScope.Assembly |
            IsolatedStorageScope.Machine, null, null);
        /// <summary>
        /// Uses whichever interface GetAllNetworkInterfaces lists first; if the list is empty,
        /// index 0 throws during construction.
        /// </summary>
        string MacAdress = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();

        public stereoToolsMain()
        {
            CheckLicense();
        }

        /// <summary>
        /// Encodes the ASCII bytes as Base64, so "AB" (0x41 0x42) becomes "QUI=". Characters
        /// outside ASCII become '?' before encoding.
        /// </summary>
        private static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.ASCIIEncoding.ASCII.GetBytes(toEncode);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        /// <summary>
        /// Reverses EncodeTo64. Text that is not valid Base64 throws FormatException, and bytes
        /// above 127 decode to '?'.
        /// </summary>
        private static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            string returnValue = System.Text.ASCIIEncoding.ASCII.GetString(encodedDataAsBytes);
            return returnValue;
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes with the platform's default symmetric algorithm under a fixed
        /// 32-byte key and 16-byte IV, then returns the ciphertext as Base64. Closing cs before
        /// ms.ToArray() writes the final padded block, which would otherwise be missing.
        /// </summary>
        private string EncryptString(string ClearText)
        {
            byte[] clearTextBytes = System.Text.UTF8Encoding.UTF8.GetBytes(ClearText);
            SymmetricAlgorithm rijn = SymmetricAlgorithm.Create();
            MemoryStream ms = new MemoryStream();
            byte[] rgbIV = ASCIIEncoding.ASCII.GetBytes("PLACEHOLDER_IV16");
            byte[] key = ASCIIEncoding.ASCII.GetBytes("PLACEHOLDER_KEY_0000000000000000");
            CryptoStream cs = new CryptoStream(ms, rijn.CreateEncryptor(key, rgbIV), CryptoStreamMode.Write);
            cs.Write(clearTextBytes, 0, clearTextBytes.Length);
            cs.Close();
            return System.Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Mirrors EncryptString with the same key and IV. The last block is processed at Close, so
        /// text that was truncated or encrypted under another key fails the padding check and
        /// throws there.
        /// </summary>
        private string DecryptString(string EncryptedText)
        {
            byte[] encryptedTextBytes = System.Convert.FromBase64String(EncryptedText);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            SymmetricAlgorithm rijn = SymmetricAlgorithm.Create();
            byte[] rgbIV = ASCIIEncoding.ASCII.GetBytes("PLACEHOLDER_IV16");
            byte[] key = ASCIIEncoding.ASCII.GetBytes("PLACEHOLDER_KEY_0000000000000000");
            CryptoStream cs = new CryptoStream(ms, rijn.CreateDecryptor(key, rgbIV), CryptoStreamMode.Write);
            cs.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
            cs.Close();
            return System.Text.UTF8Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// GetFileNames treats the constant as a search pattern. found ends as the comparison for
        /// the last name listed, and it stays false when nothing is listed.
        /// </summary>
        private bool Findlicense()
        {
            bool found = false;

            //find the new filename
            string[] files = isoStore.GetFileNames(ISOLATED_FILE_NAME);
            foreach (string file in files)
            {
                if (file == ISOLATED_FILE_NAME)
                {
                    found = true;
                }
                else
                {
                    found = false;
                }
            }
            return found;
        }

        /// <summary>
        /// FileMode.Create replaces any earlier file. The file holds one line, the Base64
        /// ciphertext, and the writer is flushed and closed before the stream. The method returns
        /// true whenever it returns, so failures show up only as exceptions.
        /// </summary>
        public bool WriteLicense(string license)
        {
            //write license request to file
            IsolatedStorageFileStream isolatedStorageFileStream1 =
                    new IsolatedStorageFileStream(ISOLATED_FILE_NAME, FileMode.Create,
                    FileAccess.Write, isoStore);
            StreamWriter streamWriter1 = new StreamWriter(isolatedStorageFileStream1);

            streamWriter1.WriteLine(EncryptString(license));
            streamWriter1.Flush();
            streamWriter1.Close();
            isolatedStorageFileStream1.Close();

            return true;
        }

        /// <summary>
        /// Sets the flag to true without any other check and returns it.
        /// </summary>
        public bool CheckLicense()
        {
            cor = true;

            return cor;
        }

        /// <summary>
        /// Turns a key string into hex text using fixed arithmetic. The string is read in groups of
        /// three characters: the first character gives its byte minus 65, the second gives its char
        /// code minus 48, and the third is skipped. Lengths 29 to 31 fill all nine groups. Shorter
        /// input leaves the later groups at zero, and 32 or more characters overruns the nine-row
        /// array and throws.
        /// </summary>
        private string decrypt_auth(string auth) //create for decrypt auth key
        {
            byte[] aa = System.Text.Encoding.ASCII.GetBytes(auth);
            int[,] a = new int[9, 2];
            int q = 0;
            for (int l = 1; l < aa.Length - 3; l = l + 3)
            {
                a[q, 0] = aa[l - 1] - 65;
                a[q, 1] = auth[l] - 48;
                q++;
            }
            // a.Length counts all 18 cells, so p gets 18 rows, but only the first nine are filled.
            // Each row holds the second value and then the first value minus the second, so the
            // group "C2x" gives a = (2, 2) and p = (2, 0).
            int[,] p = new int[a.Length, 2];
            for (int j = 0; j < 9; j++)
            {
                p[j, 0] = a[j, 1];
                p[j, 1] = a[j, 0] - a[j, 1];
            }
            // Flattens the nine pairs into 18 values in row order; the next loop regroups them as
            // six triples.
            int[] s = new int[18];
            for (int i = 0; i < 9; i++)
            {
                for (int r = 0; r < 2; r++)
                {
                    s[i * 2 + r] = p[i, r];
                }
            }
            int[,] n = new int[6, 3];
            int z = 0;
            for (int l = 0; l <= 17; l = l + 3)
            {
                n[z, 0] = s[l];
                n[z, 1] = s[l + 1];
                n[z, 2] = s[l + 2];
                z++;
            }
            int[] d = new int[6];
            for (int u = 0; u <= 5; u++)
            {
                // Joins each triple as decimal text, so (4, 1, 1) reads as 411, and (411 - 307) /
                // 2 = 52 with integer division. A negative middle or last value puts a minus sign
                // inside the text, and Convert.ToInt32 then throws.
                d[u] = (Convert.ToInt32((n[u, 0].ToString()) + (n[u, 1].ToString()) + (n[u, 2].ToString())) - 307) / 2;
            }
            // Reorders the six values, then writes each as uppercase hex padded to two digits: 52
            // gives "34" and 10 gives "0A". Values from 0 to 255 give 12 characters in all; any
            // other value gets a "0" in front of its longer hex text.
            int[] v = new int[] { d[0], d[3], d[2], d[5], d[4], d[1] };
            String fx = "";
            for (int x = 0; x <= 5; x++)
            {
                String c = v[x].ToString("X");
                if (c.Length == 2)
                {
                    fx = fx + c;
                }
                else
                {
                    fx = fx + "0" + c;
                }
            }
            return fx;
        }

        /// <summary>
        /// Returns the first codec from GetImageDecoders whose FormatID equals the format's Guid,
        /// or null when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws a fixed caption in white at alpha 10 of 255, so it is barely visible. The font
        /// size is Img.Width / 52 in integer math, so a width of 1920 gives 36; widths under 52
        /// give size 0, which the Font constructor rejects. The text's bottom edge sits at the
        /// vertical centre.
        /// </summary>
        private void addWatermark(Bitmap Img, float Offset)
        {
            Graphics graphics = Graphics.FromImage(Img);

            String str = "Vantoria Stereocam Beta, not for commercial use";
            Font font = new Font("Arial", Img.Width / 52);
            SolidBrush brush = new SolidBrush(Color.FromArgb(10, 255, 255, 255));

            SizeF strSize = graphics.MeasureString(str, font, int.MaxValue);

            // Centres the text on Width / 2 + Offset. For example, width 1920, Offset 0 and text
            // 800 wide give x = 960 - 400 = 560.
            float x = (Img.Width / 2 + Offset) - strSize.Width / 2;
            float y = Img.Height / 2 - (strSize.Height);
            float width = Img.Width;
            float height = 50;
            RectangleF rect = new RectangleF(x, y, width, height);
            Pen pen = new Pen(Color.FromArgb(50, 255, 255, 50), 10);
            graphics.DrawString(str, font, brush, rect);
        }

        /// <summary>
        /// Returns stride times height, where the stride includes row padding. For example, 101 x
        /// 10 pixels at 24 bits per pixel is 303 bytes per row, padded to 304, giving 3040. The
        /// bits are locked read-only in the bitmap's own format and unlocked before returning.
        /// </summary>
        public int getframesize(Bitmap firstFrameBitmap)
        {
            int outputBytes = 0;
            BitmapData firstFrameData = firstFrameBitmap.LockBits(new Rectangle(0, 0, firstFrameBitmap.Width, firstFrameBitmap.Height),
                ImageLockMode.ReadOnly,
                firstFrameBitmap.PixelFormat);

            outputBytes = firstFrameData.Stride * firstFrameData.Height;

            firstFrameBitmap.UnlockBits(firstFrameData);
            return outputBytes;
        }

        /// <summary>
        /// Combines the two images according to type: up to 14 takes the pixel path (1 to 12
        /// anaglyphs, 13 and 14 row interleaving), 15 and 16 put the eyes side by side, 17 and 18
        /// stack them, and 19 and 20 output one eye. OutputSizeX is the width kept from the centre
        /// of the left image. Because the inputs are copied first, the caller's bitmaps are left
        /// unchanged, and the caller owns the returned bitmap.
        /// </summary>
        public Bitmap compImage(int OutputSizeX, Bitmap origleft, Bitmap origright, int type, bool dosave, int parallax, int camAlign, int nearParallax, String savepath)
        {
            Bitmap orig = new Bitmap(origleft);
            Bitmap other = new Bitmap(origright);

            // Types above 20 match no branch below and return this plain copy; every other type
            // makes its own result.
            Bitmap result = type > 20 ? new Bitmap(orig) : null;

            //calculate converge offset
            int ofsLeft = 0;
            int ofsRight = 0;
            // camAlign 1 shifts only the left eye, 2 splits the parallax between the eyes, and 3
            // shifts only the right eye, by -parallax; any other value leaves both offsets at
            // zero. Division truncates, so camAlign 2 with parallax 7 gives 3 and -3.
            if (roc)
            {
                if (camAlign == 1)
                {
                    ofsLeft = parallax;
                    ofsRight = 0;
                }
                if (camAlign == 2)
                {
                    ofsLeft = parallax / 2;
                    ofsRight = -(parallax / 2);
                }
                if (camAlign == 3)
                {
                    ofsLeft = 0;
                    ofsRight = -parallax;
                }
            }
            else
            {
                ofsLeft = 0;
                ofsRight = 0;
            }
            // Gives the margin cut from each side: a 1920-wide image with OutputSizeX 1600 gives
            // 160. If OutputSizeX is wider than the image, the value is negative and black borders
            // appear instead.
            int offsetX = (orig.Width - OutputSizeX) / 2;

            // result starts as a copy of the left image and is edited in place. other is locked
            // with result's rectangle and pixel format, so both buffers share one layout and the
            // right image must be at least as large as the left.
            if (type <= 14)
            {
                result = new Bitmap(orig);

                Rectangle rect = new Rectangle(0, 0, result.Width, result.Height);
                BitmapData origData = result.LockBits(rect, ImageLockMode.ReadWrite, result.PixelFormat);
                BitmapData otherData = other.LockBits(rect, ImageLockMode.ReadOnly, result.PixelFormat);

                IntPtr origPointer = origData.Scan0;
                IntPtr otherPointer = otherData.Scan0;

                int origSize = Math.Abs(origData.Stride) * origData.Height;
                int otherSize = Math.Abs(otherData.Stride) * otherData.Height;
                byte[] pixelValuesOrig = new byte[origSize];
                byte[] pixelValuesOther = new byte[otherSize];
                // Keeps an unchanged copy of the left image, because pixelValuesOrig is
                // overwritten as the loops advance and reads shifted by ofsLeft would otherwise
                // pick up pixels that were already rewritten.
                byte[] pixelValuesOrig2 = new byte[origSize];
                Marshal.Copy(origPointer, pixelValuesOrig, 0, origSize);
                Marshal.Copy(origPointer, pixelValuesOrig2, 0, origSize);
                Marshal.Copy(otherPointer, pixelValuesOther, 0, origSize);

                // Gives the bytes per pixel, such as 3 for 24-bit formats. GDI+ stores these
                // formats as blue, green, red, so byte +2 is red and byte +0 is blue.
                int pixelSize = Image.GetPixelFormatSize(result.PixelFormat) / 8;
                int rowSize = pixelSize * origData.Width;

                // These coefficients are used only by types 10 to 12, which add a fraction of a
                // positive channel difference; duboisgamma is used only by type 10.
                double red = 0.45;
                double green = 0.25;
                double duboisgamma = 1.2;
                // Each matrix maps six inputs (left R, G, B, then right R, G, B) to three outputs,
                // with weights in thousandths. Row 0 fills the blue byte, row 1 green and row 2
                // red, so this matrix takes red from the left eye. The 299/587/114 rows make a
                // grey value: R 100, G 150, B 50 give (29900 + 88050 + 5700) / 1000 = 123.
                int[,] matrix_colorRedCyan = new int[,]{{0, 0, 0, 0, 0, 1000},
                 {0, 0, 0, 0, 1000, 0},
                 {1000, 0, 0, 0, 0, 0}};
                int[,] matrix_grayRedCyan = new int[,]{{0, 0, 0, 299, 587, 114},
                 {0, 0, 0, 299, 587, 114},
                 {299, 587, 114, 0, 0, 0}};
                int[,] matrix_halfRedCyan = new int[,]{{0, 0, 0, 0, 0, 1000},
                 {0, 0, 0, 0, 1000, 0},
                 {299, 587, 114, 0, 0, 0}};
                int[,] matrix_colorAmberBlue = new int[,]{{0, 0, 0, 0, 0, 1000},
                 {0, 1000, 0, 0, 0, 0},
                 {1000, 0, 0, 0, 0, 0}};
                int[,] matrix_grayAmberBlue = new int[,]{{0, 0, 0, 299, 587, 114},
                 {299, 587, 114, 0, 0, 0},
                 {299, 587, 114, 0, 0, 0}};
                int[,] matrix_halfAmberBlue = new int[,]{{0, 0, 0, 299, 587, 114},
                 {0, 1000, 0, 0, 0, 0},
                 {1000, 0, 0, 0, 0, 0}};
                int[,] matrix_colorGreenMagenta = new int[,]{{0, 0, 0, 0, 0, 1000},
                 {0, 1000, 0, 0, 0, 0},
                 {0, 0, 0, 1000, 0, 0}};
                int[,] matrix_grayGreenMagenta = new int[,]{{0, 0, 0, 299, 587, 114},
                 {299, 587, 114, 0, 0, 0},
                 {0, 0, 0, 299, 587, 114}};
                int[,] matrix_halfGreenMagenta = new int[,]{{0, 0, 0, 0, 0, 1000},
                 {299, 587, 114, 0, 0, 0},
                 {0, 0, 0, 1000, 0, 0}};
                // Types 0 and below and type 10 keep this matrix in the mixing step, and type 10
                // overwrites those bytes afterwards.
                int[,] matrix_tmp = matrix_colorRedCyan;

                if (type == 1) matrix_tmp = matrix_colorRedCyan;
                if (type == 2) matrix_tmp = matrix_colorAmberBlue;
                if (type == 3) matrix_tmp = matrix_colorGreenMagenta;
                if (type == 4) matrix_tmp = matrix_grayRedCyan;
                if (type == 5) matrix_tmp = matrix_grayAmberBlue;
                if (type == 6) matrix_tmp = matrix_grayGreenMagenta;
                if (type == 7) matrix_tmp = matrix_halfRedCyan;
                if (type == 8) matrix_tmp = matrix_halfAmberBlue;
                if (type == 9) matrix_tmp = matrix_halfGreenMagenta;
                // iy steps through the buffer a row at a time and ix a pixel at a time; each
                // output pixel samples the left eye ofsLeft pixels along its row and the right eye
                // ofsRight pixels along it.
                for (int iy = 0; iy < pixelValuesOrig.Length; iy += rowSize)
                {
                    for (int ix = 0; ix < pixelValuesOrig.Length / origData.Height; ix += pixelSize)
                    {
                        int leftBoundIndex = iy;
                        int rightBoundIndex = leftBoundIndex + rowSize;
                        int leftEyeIndex = ix + iy + ofsLeft * pixelSize;
                        int rightEyeIndex = ix + iy + ofsRight * pixelSize;

                        // For example, at 3 bytes per pixel, width 100 and ofsLeft 5, pixel 95
                        // would read byte 300 of a 300-byte row, so the last five columns turn
                        // black.
                        if (leftEyeIndex < leftBoundIndex || leftEyeIndex < 0 || leftEyeIndex >= rightBoundIndex || leftEyeIndex >= pixelValuesOrig.Length * pixelSize
                            || rightEyeIndex < leftBoundIndex || rightEyeIndex < 0 || rightEyeIndex >= rightBoundIndex || rightEyeIndex >= pixelValuesOrig.Length * pixelSize)
                        {
                            //This is where we've reached one of the sides of the image and accessed memory outside of it
                            //Just set this pixel to black
                            pixelValuesOrig[iy + ix] = 0;
                            pixelValuesOrig[iy + ix + 1] = 0;
                            pixelValuesOrig[iy + ix + 2] = 0;
                        }
                        else
                        {
                            if (type <= 12)
                            {
                                // These arrays hold the shifted samples in R, G, B order.
                                int[] leftchnl = { pixelValuesOrig2[iy + ix + 2 + ofsLeft * pixelSize],
                                                   pixelValuesOrig2[iy + ix + 1 + ofsLeft * pixelSize],
                                                   pixelValuesOrig2[iy + ix + 0 + ofsLeft * pixelSize] };
                                int[] rightchnl = { pixelValuesOther[iy + ix + 2 + ofsRight * pixelSize],
                                                    pixelValuesOther[iy + ix + 1 + ofsRight * pixelSize],
                                                    pixelValuesOther[iy + ix + 0 + ofsRight * pixelSize] };
                                if (type <= 10)
                                {
                                    for (int i = 0; i < 3; i++)
                                    {
                                        // Every matrix row sums to 1000, so dividing by 1000 keeps
                                        // the value between 0 and 255 before the byte cast; for
                                        // example, left red 200 at weight 1000 gives 200.
                                        pixelValuesOrig[iy + ix + i] = (byte)((leftchnl[0] * matrix_tmp[i, 0] +
                                            leftchnl[1] * matrix_tmp[i, 1] +
                                            leftchnl[2] * matrix_tmp[i, 2] +
                                            rightchnl[0] * matrix_tmp[i, 3] +
                                            rightchnl[1] * matrix_tmp[i, 4] +
                                            rightchnl[2] * matrix_tmp[i, 5]) / 1000);
                                    }
                                }
                                if (type == 10)  //ana_dubois
                                {


                                    // Raises each eye's channels toward its red. The left pair is
                                    // blended 191:64 out of 255, gamma-corrected, rounded and
                                    // written to the red byte, while the right eye's values fill
                                    // green and blue. For example, left R 200, G 100, B 50 gives
                                    // fr 145, fg 87, q 130 and red 145.
                                    int fr = (int)(leftchnl[1] + red * Math.Max(0, leftchnl[0] - leftchnl[1]));
                                    int fg = (int)(leftchnl[2] + green * Math.Max(0, leftchnl[0] - leftchnl[2]));

                                    int sg = (int)(rightchnl[1] + red * Math.Max(0, rightchnl[0] - rightchnl[1]));
                                    int sb = (int)(rightchnl[2] + green * Math.Max(0, rightchnl[0] - rightchnl[2]));

                                    int q = (int)((191 * fr + 64 * fg) / 255.0);
                                    int b = (int)(255 * Math.Pow(q / 255.0, 1.0 / duboisgamma) + 0.5);
                                    int r = sg;
                                    int g = sb;

                                    pixelValuesOrig[iy + ix + 0] = (byte)g;
                                    pixelValuesOrig[iy + ix + 1] = (byte)r;
                                    pixelValuesOrig[iy + ix + 2] = (byte)b;

                                }
                                if (type == 11) //anaglyphgray
                                {

                                    // Blends the right eye's adjusted red and green into the blue
                                    // byte; the left eye's adjusted red goes to the green byte and
                                    // its adjusted green to the red byte.
                                    int fr = (int)(rightchnl[0] + red * Math.Max(0, rightchnl[2] - rightchnl[0]));
                                    int fg = (int)(rightchnl[1] + green * Math.Max(0, rightchnl[2] - rightchnl[1]));

                                    int sg = (int)(leftchnl[0] + red * Math.Max(0, leftchnl[2] - leftchnl[0]));
                                    int sb = (int)(leftchnl[1] + green * Math.Max(0, leftchnl[2] - leftchnl[1]));

                                    int r = (int)((191 * fr + 64 * fg) / 255.0);
                                    int g = sg;
                                    int b = sb;

                                    pixelValuesOrig[iy + ix + 0] = (byte)r;
                                    pixelValuesOrig[iy + ix + 1] = (byte)g;
                                    pixelValuesOrig[iy + ix + 2] = (byte)b;
                                }
                                if (type == 12) //trioscopic anaglyph
                                {

                                    // Lifts channels toward green: the left eye's blend goes to
                                    // the green byte, and the right eye's adjusted blue and red go
                                    // to the blue and red bytes.
                                    int fg = (int)(leftchnl[2] + red * Math.Max(0, leftchnl[1] - leftchnl[2]));
                                    int fr = (int)(leftchnl[0] + green * Math.Max(0, leftchnl[1] - leftchnl[0]));

                                    int sg = (int)(rightchnl[2] + red * Math.Max(0, rightchnl[1] - rightchnl[2]));
                                    int sb = (int)(rightchnl[0] + green * Math.Max(0, rightchnl[1] - rightchnl[0]));

                                    int r = (int)((191 * fr + 64 * fg) / 255.0);
                                    int g = sg;
                                    int b = sb;

                                    pixelValuesOrig[iy + ix + 0] = (byte)g;
                                    pixelValuesOrig[iy + ix + 1] = (byte)r;
                                    pixelValuesOrig[iy + ix + 2] = (byte)b;
                                }
                            }
                            if (type == 13 || type == 14)//hInt / sbs
                            {
                                // Even rows (0, 2, …) take the right image and odd rows take the
                                // left image, each shifted by its offset.
                                if (((iy / (pixelSize * origData.Width)) % 2) == 0)
                                {
                                    for (int i = 0; i < 3; i++)
                                    {
                                        pixelValuesOrig[iy + ix + i] =
                                            pixelValuesOther[iy + ix + i + ofsRight * pixelSize];
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < 3; i++)
                                    {
                                        pixelValuesOrig[iy + ix + i] =
                                            pixelValuesOrig2[iy + ix + i + ofsLeft * pixelSize];
                                    }
                                }
                            }
                        }
                    }
                }
                // The edits exist only in the managed array until they are copied back here.
                Marshal.Copy(pixelValuesOrig, 0, origPointer, origSize);
                result.UnlockBits(origData);
                other.UnlockBits(otherData);

                Bitmap outimg;
                // Crops by drawing result shifted left by offsetX over black, so -160 keeps source
                // columns 160 to 1759 of a 1920-wide image.
                outimg = new Bitmap(OutputSizeX, result.Height);
                Graphics g1 = Graphics.FromImage(outimg);
                g1.FillRectangle(Brushes.Black, new Rectangle(0, 0, OutputSizeX, result.Height));
                g1.DrawImage(result, -offsetX, 0);
                g1.Dispose();

                // The copies are released here because this path returns early, and the file is
                // saved as TIFF rather than JPEG.
                result.Dispose();
                orig.Dispose();
                other.Dispose();
                if (dosave)
                {
                    outimg.Save(savepath, ImageFormat.Tiff);
                }
                return outimg;
            }
            if (type == 15) //full left right
            {
                // Source and destination rectangles have equal sizes, so nothing is scaled. The
                // right eye's rectangles run past the canvas edge and are clipped there, so with
                // OutputSizeX 1600 and offsetX 160 each half shows columns 160 to 1759.
                GraphicsUnit gu = GraphicsUnit.Pixel;
                result = new Bitmap(OutputSizeX * 2, orig.Height);
                Graphics myGraph = Graphics.FromImage(result);

                Rectangle srcRectLeftEye = new Rectangle(-ofsLeft + offsetX, 0, OutputSizeX, orig.Height);
                Rectangle srcRectRightEye = new Rectangle(-ofsRight + offsetX, 0, OutputSizeX + ofsRight + offsetX, orig.Height);


                Rectangle destRectLeftEye = new Rectangle(0, 0, OutputSizeX, orig.Height);
                Rectangle destRectRightEye = new Rectangle(OutputSizeX, 0, OutputSizeX + offsetX + ofsRight, orig.Height);


                myGraph.FillRectangle(Brushes.Black, new Rectangle(0, 0, result.Width, result.Height));

                myGraph.DrawImage(orig, destRectLeftEye, srcRectLeftEye, gu);
                myGraph.DrawImage(other, destRectRightEye, srcRectRightEye, gu);
                myGraph.Dispose();

            }
            if (type == 16) //full right left
            {
                // Mirrors type 15 with the eyes swapped; the left eye is clipped at the right edge
                // of the canvas.
                GraphicsUnit gu = GraphicsUnit.Pixel;
                result = new Bitmap(OutputSizeX * 2, orig.Height);
                Graphics myGraph = Graphics.FromImage(result);


                Rectangle srcRectRightEye = new Rectangle(-ofsRight + offsetX, 0, OutputSizeX, orig.Height);
                Rectangle srcRectLeftEye = new Rectangle(-ofsLeft + offsetX, 0, OutputSizeX + ofsLeft + offsetX, orig.Height);

                Rectangle destRectRightEye = new Rectangle(0, 0, OutputSizeX, orig.Height);
                Rectangle destRectLeftEye = new Rectangle(OutputSizeX, 0, OutputSizeX + offsetX + ofsLeft, orig.Height);

                myGraph.FillRectangle(Brushes.Black, new Rectangle(0, 0, result.Width, result.Height));

                myGraph.DrawImage(other, destRectRightEye, srcRectRightEye, gu);
                myGraph.DrawImage(orig, destRectLeftEye, srcRectLeftEye, gu);
                myGraph.Dispose();
            }
            if (type == 17) //half left right
            {
                // Draws each eye at the left image's full size, moved sideways by its offset minus
                // offsetX; the canvas width cuts it to OutputSizeX.
                result = new Bitmap(OutputSizeX, orig.Height * 2);
                Graphics myGraph = Graphics.FromImage(result);

                myGraph.FillRectangle(Brushes.Black, new Rectangle(0, 0, result.Width, result.Height));

                myGraph.DrawImage(orig, new Rectangle(ofsLeft - offsetX, 0, orig.Width, orig.Height));
                // other is drawn into a rectangle the size of orig, so a right image of a
                // different size is scaled to fit.
                myGraph.DrawImage(other, new Rectangle(ofsRight - offsetX, orig.Height, orig.Width, orig.Height));
                myGraph.Dispose();
            }
            if (type == 18) //half right left
            {
                result = new Bitmap(OutputSizeX, orig.Height * 2);
                Graphics myGraph = Graphics.FromImage(result);

                myGraph.FillRectangle(Brushes.Black, new Rectangle(0, 0, result.Width, result.Height));

                myGraph.DrawImage(other, new Rectangle(ofsRight - offsetX, 0, orig.Width, orig.Height));
                myGraph.DrawImage(orig, new Rectangle(ofsLeft - offsetX, orig.Height, orig.Width, orig.Height));
                myGraph.Dispose();
            }

            if (type == 19) //Half SSBS, left eye
            {
                // Types 19 and 20 place their single eye the same way types 17 and 18 do.
                result = new Bitmap(OutputSizeX, orig.Height);
                Graphics myGraph = Graphics.FromImage(result);

                myGraph.FillRectangle(Brushes.Black, new Rectangle(0, 0, result.Width, result.Height));
                myGraph.DrawImage(orig, new Rectangle(ofsLeft - offsetX, 0, orig.Width, orig.Height));
                myGraph.Dispose();
            }
            if (type == 20) //Half SSBS, right eye
            {
                result = new Bitmap(OutputSizeX, orig.Height);
                Graphics myGraph = Graphics.FromImage(result);

                myGraph.FillRectangle(Brushes.Black, new Rectangle(0, 0, result.Width, result.Height));
                myGraph.DrawImage(other, new Rectangle(ofsRight - offsetX, 0, orig.Width, orig.Height));
                myGraph.Dispose();
            }
            // Every type above 14 reaches this point; the caller owns result, which dosave writes
            // to savepath as JPEG.
            orig.Dispose();
            other.Dispose();
            if (dosave)
            {
                result.Save(savepath, ImageFormat.Jpeg);
            }
            return result;
        }
    }
}
