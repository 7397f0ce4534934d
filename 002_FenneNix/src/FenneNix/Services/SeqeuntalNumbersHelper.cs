namespace FenneNix {
    public class SeqeuntalNumbersHelper {
        #region Next sequence number

        /// <summary>
        /// This method cavaluates the numeric parts
        /// of <paramref name="lastnumber" />
        /// It finds the portion of <paramref name="lastnumber" />
        /// that contains the numeric portion.
        /// It then adds as little as is necessary to
        /// that value to get the next value.
        /// </summary>
        /// <param name="lastnumber"></param>
        /// <returns></returns>
        public static string GetNextSequenceNumber(string lastnumber) {
            string result = string.Empty;
            int firstposNum = -1;
            int lastposNum = -1;

            // The leading "~" guarantees a non-digit in front of any digit run, so the scan always
            // finds where the run begins. It is stripped again before returning.
            var temp1 = "~" + lastnumber;
            int i = temp1.Length;

            // The scan runs right to left. firstposNum marks the rightmost digit and lastposNum
            // the non-digit just before that run, so only the last run of digits is incremented.
            for (int n = i - 1; n >= 0; n -= 1) {
                if (!ReflectionHelper.IsNumber(temp1.Mid(n, 1))) {
                    if (firstposNum != -1 && lastposNum == -1) {
                        lastposNum = n;
                    }
                }
                else if (firstposNum == -1) {
                    firstposNum = n;
                }

                if (lastposNum > -1 && firstposNum > -1) {
                    break;
                }
            }

            // With no digits at all, "1" is appended: "ABC" becomes "ABC1" and an empty string
            // becomes "1".
            if (firstposNum == -1) {
                result = string.Format("{0}{1}", temp1, 1);
            }
            else {
                // when lastposNum is -1, draw it back to the begining
                if (lastposNum == -1) {
                    lastposNum = 0;
                }

                var beforeNumeric = string.Empty;
                var afterNumeric = string.Empty;

                // extract the numeric portion of the supplied string
                var numPart = temp1.Mid(lastposNum + 1, (firstposNum - lastposNum));

                // extract the non-numeric sections so that they can be reapplied
                // back the numeric part.
                if (lastposNum > -1) {
                    beforeNumeric = temp1.Left(lastposNum + 1);
                }

                if ((i - 1) > firstposNum) {
                    afterNumeric = temp1.Right(i - 1 - firstposNum);
                }

                i = numPart.Length;

                // convert the numeric part to a number and increment by 1.
                var num = System.Convert.ToInt64(numPart) + 1;
                var mx = System.Convert.ToString(num).Length;

                // The width grows only when the number outgrows its zero padding: "INV-0099" gives
                // "INV-0100", "A9" gives "A10", and "PO12-A" gives "PO13-A".
                if (mx > i) {
                    i = mx;
                }

                // pad the number with leading zeroes
                var resultNumberPart = num.ToString("D" + i);

                // reapply the non-numeric parts before and after the numeric part to the resulting number
                result = beforeNumeric + resultNumberPart + afterNumeric;
            }

            // This drops the "~" added before the scan.
            result = result.Right(result.Length - 1);

            return result;
        }

        #endregion
    }
}
