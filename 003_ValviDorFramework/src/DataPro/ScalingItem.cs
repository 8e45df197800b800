/*
 * Holds one SCALING statement. Parse splits it into a channel name with an optional power-of-ten
 * factor and units, a scaling type, raw output limits, calibration points and, for the AB/X and
 * A/X types, two integer factors; ToString writes the same layout back. Scale, FormatScale and
 * BackScale map raw readings through straight segments between consecutive calibration points, and
 * the division types first reshape the input with _factorA and _factorB. GetSlopeOffset reduces
 * the table to one line, detects how raw inputs encode sign, and sets InputSignType, ValueBitCount
 * and OutOfRange. SetSlopeOffset and SetComplexPoints later read those values when they rebuild
 * the table, and both finish in ValidatePoints. Rescale moves the item to another unit and picks a
 * new power-of-ten factor.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ValviDor.Framework.UnitsOfMeasure;

namespace ValviDor.Framework.DataPro
{
    /// <summary>
    /// Copy, the BaseItem constructor and Clone each build a new calibration array and a new Units
    /// object for the copy instead of reusing the source's references.
    /// </summary>
    [Serializable]
    public class ScalingItem : BaseItem, ICloneable
    {
        /// <summary>
        /// Text forms of the scaling type, as they appear in the statement's third token;
        /// StringToScalingType reads them case-insensitively and ScalingTypeToString writes them
        /// back.
        /// </summary>
        private const string _axplusb = "AX+B";
        private const string _abdivx = "AB/X";
        private const string _adivx = "A/X";
        /// <summary>
        /// NO_SCALING is only ever written; on read, it and any unrecognised type text both become
        /// NoScale.
        /// </summary>
        private const string _noscale = "NO_SCALING";

        /// <summary>
        /// Sentinel raw value 0xFFFF: the AB/X and A/X transforms treat it like zero, and
        /// ValidatePoints never inserts a midpoint whose input is at or above it.
        /// </summary>
        private const ushort INFIN = 0xFFFF;
        private ScalingType _type = ScalingType.NoScale;
        /// <summary>
        /// Limits in unscaled output units; multiply by _factor for display values (MinOutValue,
        /// MaxOutValue). SetSlopeOffset narrows them to what its line can reach over the raw input
        /// range.
        /// </summary>
        private int _min, _max;
        /// <summary>
        /// Calibration table of raw-input/output pairs, ascending by input read as unsigned 16-bit
        /// once ValidatePoints has run. The default constructor makes it empty; Parse,
        /// SetSlopeOffset and SetComplexPoints replace it outright.
        /// </summary>
        public CalibPoint[] _calib = null;
        /// <summary>
        /// Operands of the AB/X and A/X transforms; Parse reads them and ToString writes them only
        /// when the type is not AX+B.
        /// </summary>
        private int _factorA, _factorB;

        /// <summary>
        /// Replaced by DisassembleScalingName; Rescale changes it in place through SetUnit.
        /// </summary>
        private Units _units;
        /// <summary>
        /// Multiplier from raw table output to displayed value. Rescale always leaves a power of
        /// ten here; 1 means no scaling and leaves the factor out of the assembled name.
        /// </summary>
        private double _factor;
        /// <summary>
        /// Channel part of the scaling name: everything before the optional '-', factor and units.
        /// </summary>
        private string _cname;
        /// <summary>
        /// Lets Parse resolve a point token that CalibPoint cannot parse by itself; when null, such
        /// tokens are not resolved.
        /// </summary>
        private GetVariable _getVar = null;
        /// <summary>
        /// True when the parsed minimum is negative. It selects the Int16 rather than the UInt16
        /// limit in AdjustFactor and adds a leading '-' to the picture format.
        /// </summary>
        private bool _signed;

        /// <summary>
        /// Runs the default constructor first, so the item gets the same empty defaults and then
        /// only gains the variable resolver.
        /// </summary>
        public ScalingItem(GetVariable getVar) :this()
        {
            _getVar = getVar;
        }

        /// <summary>
        /// An empty, not null, calibration array makes an unconfigured item throw "No calibration!"
        /// from AXPlusB instead of a null reference error. Factor 1 leaves Scale output equal to
        /// the table output.
        /// </summary>
        public ScalingItem() : base()
        {
            _type = ScalingType.NoScale;
            _min = _max = 0;
            _calib = new CalibPoint[0];
            _getVar = null;
            _units = new Units(UnitType.UserDefined);
            _factor = 1;
            _signed = false;
            OutOfRange = false;
            InputSignType = SignType.Unsigned;
            Complex = false;
            ValueBitCount = 0;
            UseAttributes = false;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="src">source object</param>
        public ScalingItem(BaseItem src) : base()
        {
            // Only base() runs before Copy. When src is not a ScalingItem, the fields of this
            // class keep their declared initial values, which leaves _calib null and _units unset.
            Copy(src);
        }

        /// <summary>
        /// copy another scaling item to our item
        /// </summary>
        /// <param name="src"></param>
        public override void Copy(BaseItem src)
        {
            base.Copy(src);
            // A plain BaseItem source copies only the base fields.
            if (src is ScalingItem)
            {
                var si = src as ScalingItem;
                _type = si._type;
                _min = si._min;
                _max = si._max;
                if (si._calib != null)
                {
                    // Gives this item its own array, so replacing an entry or the whole table in
                    // one item leaves the other item's array in place.
                    _calib = new CalibPoint[si._calib.Length];
                    Array.Copy(si._calib, _calib, si._calib.Length);
                }
                else
                    _calib = null;
                _factorA = si._factorA;
                _factorB = si._factorB;
                // Builds a new Units from the source's instead of sharing the reference, so a
                // later Rescale of one item does not change the other's unit.
                _units = new Units(si._units);
                _factor = si._factor;
                _cname = si._cname;
                // The variable resolver delegate is shared, not duplicated.
                _getVar = si._getVar;
                _signed = si._signed;
                OutOfRange = si.OutOfRange;
                InputSignType = si.InputSignType;
                Complex = si.Complex;
                ValueBitCount = si.ValueBitCount;
                Gradient = si.Gradient;
                Intercept = si.Intercept;
                UseAttributes = si.UseAttributes;
            }
        }

        public string ChannelName
        {
            get { return _cname; }
            set { _cname = value; }
        }

        public int Maximum
        {
            get { return _max; }
            set { _max = value; }
        }

        public int Minimum
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Factor
        {
            get { return _factor; }
            set { _factor = value; }
        }

        /// <summary>
        /// Reads scale _max by the factor: _max 250 with factor 0.1 gives 25. Writes divide by the
        /// factor and round with Convert.ToInt32, which rounds halves to the even integer.
        /// </summary>
        public double MaxOutValue
        {
            get { return _max * _factor; }
            set { _max = Convert.ToInt32(value / _factor); }
        }

        /// <summary>
        /// Same conversion as MaxOutValue, applied to _min.
        /// </summary>
        public double MinOutValue
        {
            get { return _min * _factor; }
            set { _min = Convert.ToInt32(value / _factor); }
        }

        /// <summary>
        /// Has no setter; the Units object is replaced only by parsing, copying or cloning, and
        /// Rescale changes its unit in place.
        /// </summary>
        public Units Units
        {
            get { return _units; }
        }

        /// <summary>
        /// GetSlopeOffset and SetSlopeOffset throw NotSupportedException unless this is AXPlusB,
        /// and Parse expects the A and B factors for the other types.
        /// </summary>
        public ScalingType ScaleType
        {
            get { return _type; }
            set { _type = value; }
        }

        #region "Serialized Extension Properties"
        /// <summary>
        /// gets or sets the flag for values falling outside the min and max values
        /// </summary>
        public bool OutOfRange { get; set; }

        /// <summary>
        /// gets or sets the input sign type
        /// </summary>
        public ScalingItem.SignType InputSignType { get; set; }

        /// <summary>
        /// gets or sets the flag for complex points
        /// </summary>
        public bool Complex { get; set; }

        /// <summary>
        /// gets or sets the magnitude of the scaling value
        /// </summary>
        public byte ValueBitCount { get; set; }

        /// <summary>
        /// gets the slope when the data can be represented by a single linear equation
        /// </summary>
        public double Gradient { get; set; }

        /// <summary>
        /// gets the intercept when the data can be represented by a single linear equation
        /// </summary>
        public double Intercept { get; set; }

        /// <summary>
        /// gets or sets the flag for using attributes
        /// </summary>
        public bool UseAttributes { get; set; }

        #endregion "Serialized Extension Properties"

        /// <summary>
        /// Removes out of range values from the integer and value arrays
        /// </summary>
        /// <param name="x">the integer array</param>
        /// <param name="y">the value array</param>
        /// <returns></returns>
        private bool RemoveOutOfRangeValues(ref double[] x, ref double[] y)
        {
            // A point counts as an out-of-range marker only when its output is nonzero, equals the
            // all-nines value OutOfRangeValue builds from it, and lies outside _min.._max. Output
            // 9999 with _max 5000 is dropped, while 9999 with _max 10000 is kept as a real point.
            // The zero test comes first, so Log10 is never given zero.
            bool oor = false;
            var x2 = new System.Collections.Generic.List<double>();
            var y2 = new System.Collections.Generic.List<double>();
            for (int i = 0; i < _calib.Length; i++)
            {
                if (_calib[i].Out.Value != 0
                    && _calib[i].Out.Value == OutOfRangeValue(_calib[i].Out.Value)
                    && (_calib[i].Out.Value < this._min || _calib[i].Out.Value > this._max))
                {
                    // don't add to temp
                    oor = true;
                }
                else
                {
                    x2.Add(_calib[i].In.Value);
                    y2.Add(_calib[i].Out.Value);
                }
            }

            // Both arrays are replaced even when nothing was dropped; the return value reports
            // whether any point was removed.
            x = x2.ToArray();
            y = y2.ToArray();

            return oor;
        }

        /// <summary>
        /// creates a representation of the OOR value
        /// </summary>
        /// <param name="val">the value</param>
        /// <returns></returns>
        private int OutOfRangeValue(int val)
        {
            // Builds a run of nines with the same digit count and sign as val: 123 gives 999 and
            // -45 gives -99. For 0 the sign factor is 0, so the result is 0. Anything longer than
            // four digits is pinned to 59999 or -59999, so 12345 gives 59999.
            int retVal = Math.Sign(val) * (int)(Math.Pow(10.0, Math.Truncate(Math.Log10(Math.Abs(val))) + 1) - 1);
            if (retVal < -9999)
                retVal = -59999;
            else if (retVal > 9999)
                retVal = 59999;
            return retVal;
        }

        /// <summary>
        /// Infers how raw inputs of bitCount bits encode negative numbers, using only the
        /// calibration points. A negative input means Signed outright, and fewer than four points
        /// mean Unsigned. Otherwise the first input in the top half of the raw range is tested
        /// against the line through points 0 and 1, read three ways: as is (Unsigned), minus
        /// 2^bitCount (Signed) or minus the top-bit value (SignBit). If none fits, the line through
        /// the last two points decides from its slope's sign once an output from that point on is
        /// negative.
        /// </summary>
        private void DetectSignType(double[] x, double[] y, byte bitCount)
        {
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] < 0)
                {
                    InputSignType = SignType.Signed;
                    return;
                }
            }

            if (x.Length < 4)
            {
                InputSignType = SignType.Unsigned;
                return;
            }

            // With bitCount 16 this is 32768, the lowest value with the top bit set.
            int absMin = 1 << (bitCount - 1);
            int index = Array.FindIndex(x, n => n >= absMin);
            // Needs points 0 and 1 below the top half to build the reference line. An index of -1
            // (no top-half input), 0 or 1 skips all tests and ends in Unsigned.
            if (index > -1 && index > 1)
            {
                // Points 0-1 and index can be repesented by a single line if unsigned
                LinearEquation le = new LinearEquation(x[0], y[0], x[1], y[1]);
                if ((int)Math.Round(le.GetY(x[index])) == y[index])
                {
                    InputSignType = SignType.Unsigned;
                    return;
                }

                // Could signed data be the the source?
                int input = (int)x[index] - (1 << bitCount);
                if ((int)Math.Round(le.GetY(input)) == y[index])
                {
                    InputSignType = SignType.Signed;
                    return;
                }

                // Could a sign bit make the +/- data work?
                input = (int)x[index] - absMin;
                if ((int)Math.Round(le.GetY(input)) == y[index])
                {
                    InputSignType = SignType.SignBit;
                    return;
                }

                int last = x.GetUpperBound(0);
                // The fallback compares against the slope of the final segment, not the first one.
                le = new LinearEquation(x[last - 1], y[last - 1], x[last], y[last]);

                // evaluate remaining values
                for (int i = index; i < x.Length; i++)
                {
                    // Only negative outputs at or after index are examined. A zero slope decides
                    // nothing, so the loop continues and, if nothing else matches, ends in
                    // Unsigned.
                    if (Math.Sign(y[i]) < 0)
                    {
                        if (le.Slope > 0)
                        {
                            InputSignType = SignType.Signed;
                            return;
                        }
                        if (le.Slope < 0)
                        {
                            InputSignType = SignType.SignBit;
                            return;
                        }
                    }
                }
            }

            InputSignType = SignType.Unsigned;
        }

        /// <summary>
        /// Fits one line to the AX+B table and reports whether it represents every point. Slope and
        /// offset come back in displayed units, together with the adjusted X and Y arrays. Other
        /// types throw NotSupportedException, and fewer than two points return true with slope 1,
        /// offset 0 and null arrays. As side effects it sets OutOfRange and, depending on
        /// UseAttributes and the sign type, Complex, InputSignType and ValueBitCount, which
        /// SetSlopeOffset relies on later.
        /// </summary>
        public bool GetSlopeOffset(out double slope, out double offset, byte bitCount, out double[] X, out double[] Y)
        {
            offset = 0.0;
            slope = 1.0;
            X = Y = null;
            if (_type != ScalingType.AXPlusB)
                throw new NotSupportedException();
            if (_calib == null || _calib.Length < 2)
                return true;

            X = new double[_calib.Length];
            Y = new double[_calib.Length];
            for (int i = 0; i < _calib.Length; i++)
            {
                X[i] = _calib[i].In.Value;
                Y[i] = _calib[i].Out.Value;
            }

            // remove "out of range values" from regression values since they 
            // are not actual calibration points
            OutOfRange = RemoveOutOfRangeValues(ref X, ref Y);

            // With UseAttributes set, the current InputSignType is kept as it is.
            if (!UseAttributes)
                DetectSignType(X, Y, bitCount);

            var x2 = new System.Collections.Generic.List<double>(X);
            var y2 = new System.Collections.Generic.List<double>(Y);

            // Signed: top-half inputs are rewritten as negative values. With bitCount 16, 65535
            // becomes -32768 + 32767 = -1, and 32768 becomes -32768.
            if (InputSignType == SignType.Signed)
            {
                int absMin = 1 << (bitCount - 1);
                int signMask = absMin - 1;

                for (int i = x2.Count - 1; i >= 0; i--)
                {
                    if (x2[i] >= absMin)
                        x2[i] = -absMin + ((int)x2[i] & signMask);
                }

                X = x2.ToArray();
                Y = y2.ToArray();
            }
            else if (InputSignType == SignType.SignBit)
            {
                // SignBit needs the magnitude width. Exactly four points means every bit below the
                // sign bit holds magnitude. Otherwise, when Y[0]'s output repeats, idx1 is 0 (Y[0]
                // matches itself) and idx2 is the next repeat; the bit length of the XOR of their
                // inputs, minus one, becomes ValueBitCount. For example, inputs 0 and 0x8000 XOR
                // to 0x8000, which takes sixteen shifts, giving 15. If neither case applies, the
                // earlier ValueBitCount stays.
                if (x2.Count == 4)
                {
                    // special case for a representation of signed values
                    ValueBitCount = Convert.ToByte(bitCount - 1);
                }
                else if (Array.FindAll(Y, n => n == y2[0]).Length > 1)
                {
                    // attempt to derive number of bits used to represent signed values
                    int idx1 = Array.FindIndex(Y, 0, n => n == y2[0]);
                    if (idx1 > -1)
                    {
                        int idx2 = Array.FindIndex(Y, idx1 + 1, n => n == y2[0]);
                        if (idx2 > -1)
                        {
                            int exp = (ushort)X[idx1] ^ (ushort)X[idx2];
                            int i = 0;
                            do
                            {
                                exp >>= 1;
                                i++;
                            } while (exp != 0);
                            ValueBitCount = Convert.ToByte(i - 1);
                        }
                    }
                }

                // With bitCount 16 and ValueBitCount 13: valueMax 8191, signBit 32768, zeroNeg
                // 40959.
                int valueMax = (1 << ValueBitCount) - 1;
                int zeroNeg = (1 << (bitCount - 1)) + valueMax;
                int signBit = 1 << (bitCount - 1);

                // Walks backwards so RemoveAt never skips the element after a removed one. When
                // unused bits sit between the sign bit and the magnitude, only inputs 0, valueMax
                // and zeroNeg survive. Otherwise negative zero is dropped and other sign-bit
                // inputs become negative magnitudes, so 32771 becomes -3.
                for (int i = x2.Count - 1; i >= 0; i--)
                {
                    if (bitCount - ValueBitCount > 1 && x2[i] != 0 && x2[i] != valueMax && x2[i] != zeroNeg)
                    {
                        // don't know what a never seen value means yet, so remove it
                        x2.RemoveAt(i);
                        y2.RemoveAt(i);
                    }
                    else if (x2[i] == signBit)
                    {
                        // 0 with sign bit, remove it since 0 will be presented as + zero
                        x2.RemoveAt(i);
                        y2.RemoveAt(i);
                    }
                    else if (x2[i] > signBit)
                    {
                        // take underlying magnitude value and invert
                        x2[i] -= signBit;
                        x2[i] *= -1;
                    }
                }

                X = x2.ToArray();
                Y = y2.ToArray();
            }

            // Outputs become display values, so the fitted slope and offset are in displayed
            // units; SetSlopeOffset divides by _factor to undo this.
            for (int i = 0; i < Y.Length; i++)
            {
                Y[i] *= _factor;
            }

            // With attributes, the stored Gradient and Intercept are returned unless Complex is
            // set; in that case slope and offset stay 1 and 0 and the result is false.
            if (UseAttributes)
            {
                if (!Complex)
                {
                    slope = this.Gradient;
                    offset = this.Intercept;
                }
                return !Complex;
            }

            // Exactly two points give an exact line. Any other count, including one or zero left
            // after the removals above, goes to Regression, and its result, negated, becomes
            // Complex and the return value.
            if (Y.Length == 2)
            {
                LinearEquation lin = new LinearEquation(X[0], Y[0], X[1], Y[1]);
                slope = lin.Slope;
                offset = lin.Intercept;
                Complex = false;
            }
            else
                Complex = !LinearEquation.Regression(X, Y, X.Length, ref slope, ref offset);

            return !Complex;
        }

        /// <summary>
        /// Rebuilds the calibration table from a display-unit line. It uses the current
        /// InputSignType, OutOfRange and ValueBitCount over a raw width of bitCount bits, normally
        /// as GetSlopeOffset left them. It narrows _min and _max to what the line yields over the
        /// raw range. It then builds the end points, plus flat out-of-range steps when OutOfRange
        /// is set, in the raw encoding. ValidatePoints sorts them and fills gaps. Non-AX+B items
        /// throw NotSupportedException.
        /// </summary>
        public void SetSlopeOffset(double slope, double offset, byte bitCount)
        {
            if (_type != ScalingItem.ScalingType.AXPlusB)
                throw new NotSupportedException();

            this.Gradient = slope;
            this.Intercept = offset;

            // A display slope of 0.5 with factor 0.1 becomes 5 raw output counts per input step.
            slope /= _factor;
            offset /= _factor;

            LinearEquation le = new LinearEquation(slope, offset);
            var X_List = new System.Collections.Generic.List<int>();
            var Y_List = new System.Collections.Generic.List<int>();
            /************** Sign Bit Opp **************/
            Range<int> range = new Range<int>();
            // Starts from the inputs at which the line reaches _min and _max. Each branch below
            // clamps these and takes the out-of-range marker values from the outputs at the
            // clamped ends.
            range.Min = (int)Math.Round(le.GetX(_min));
            range.Max = (int)Math.Round(le.GetX(_max));
            int oorLessMin = OutOfRangeValue((int)le.GetY(range.Min));
            int oorGreaterMax = OutOfRangeValue((int)le.GetY(range.Max));

            if (InputSignType == SignType.Unsigned)
            {
                // Unsigned inputs span 0 .. 2^bitCount-1. Take bitCount 8, raw slope 1, raw offset
                // -10 and _min 5: y(0) is -10, so _min stays 5; range.Min is 15, with output 5,
                // whose marker is 9. With OutOfRange set, the table starts (0,9), (14,9), (15,5).
                var absRange = new Range<int>(0, (1 << bitCount) - 1);
                int tempY = (int)Math.Round(le.GetY(absRange.Min));
                _min = Math.Max(_min, tempY);
                tempY = (int)Math.Round(le.GetY(absRange.Max));
                _max = Math.Min(_max, tempY);
                range.Min = (int)Math.Round(le.GetX(_min));
                range.Max = (int)Math.Round(le.GetX(_max));
                range.Min = Math.Max(range.Min, 0);
                range.Max = Math.Min(range.Max, 0xFFFF);
                oorLessMin = OutOfRangeValue((int)Math.Round(le.GetY(range.Min)));
                oorGreaterMax = OutOfRangeValue((int)Math.Round(le.GetY(range.Max)));
                // Below range.Min: with OutOfRange, a flat marker step runs from 0 to range.Min -
                // 1, as one point when those coincide; without it, a single point at 0 lies on the
                // line.
                if (absRange.Min < range.Min)
                {
                    if (OutOfRange)
                    {
                        X_List.Add(absRange.Min);
                        Y_List.Add(oorLessMin);

                        if (range.Min - 1 > absRange.Min)
                        {
                            X_List.Add(range.Min - 1);
                            Y_List.Add(oorLessMin);
                        }
                    }
                    else
                    {
                        X_List.Add(absRange.Min);
                        Y_List.Add((int)Math.Round(le.GetY(absRange.Min)));
                    }
                }
                X_List.Add(range.Min);
                Y_List.Add((int)Math.Round(le.GetY(range.Min)));
                X_List.Add(range.Max);
                Y_List.Add((int)Math.Round(le.GetY(range.Max)));
                // Mirror of the lower side, added only with OutOfRange; without it the table ends
                // at range.Max.
                if (OutOfRange && absRange.Max > range.Max)
                {
                    if (range.Max + 1 < absRange.Max)
                    {
                        X_List.Add(range.Max + 1);
                        Y_List.Add(oorGreaterMax);
                    }
                    X_List.Add(absRange.Max);
                    Y_List.Add(oorGreaterMax);
                }
            }
            else if (InputSignType == SignType.Signed)
            {
                // Signed inputs span -2^(bitCount-1) .. 2^(bitCount-1)-1, and negatives are stored
                // by adding max: for 16 bits, -1 is stored as 65535 and the lowest value as 32768.
                // Here range keeps the inputs found from the incoming _min and _max, limited only
                // to the Int16 span.
                var absRange = new Range<int>(-(1 << (bitCount - 1)), (1 << (bitCount - 1)) - 1);
                int max = (1 << bitCount);
                int tempY = (int)Math.Round(le.GetY(absRange.Min));
                _min = Math.Max(_min, tempY);
                tempY = (int)Math.Round(le.GetY(absRange.Max));
                _max = Math.Min(_max, tempY);

                if (range.Min < Int16.MinValue)
                    range.Min = Int16.MinValue;
                else if (range.Min > Int16.MaxValue)
                    range.Min = Int16.MaxValue;

                if (range.Max < Int16.MinValue)
                    range.Max = Int16.MinValue;
                else if (range.Max > Int16.MaxValue)
                    range.Max = Int16.MaxValue;

                oorLessMin = OutOfRangeValue((int)Math.Round(le.GetY(range.Min)));
                oorGreaterMax = OutOfRangeValue((int)Math.Round(le.GetY(range.Max)));
                // Positive side first: 0 and range.Max on the line, then markers up to the top
                // positive input. The extra step point is skipped when the last output already
                // equals the marker.
                X_List.Add(0);
                Y_List.Add((int)Math.Round(le.GetY(0)));
                X_List.Add(range.Max);
                Y_List.Add((int)Math.Round(le.GetY(range.Max)));
                if (OutOfRange && absRange.Max > range.Max)
                {
                    if (range.Max + 1 < absRange.Max && Y_List[Y_List.Count - 1] != oorGreaterMax)
                    {
                        X_List.Add(range.Max + 1);
                        Y_List.Add(oorGreaterMax);
                    }
                    X_List.Add(absRange.Max);
                    Y_List.Add(oorGreaterMax);
                }
                // Negative side in stored form: markers from the lowest value up to range.Min - 1,
                // then range.Min and -1 (stored as max - 1) on the line.
                if (OutOfRange && absRange.Min < range.Min)
                {
                    X_List.Add(absRange.Min + max);
                    Y_List.Add(oorLessMin);
                    if (range.Min - 1 > absRange.Min)
                    {
                        X_List.Add(range.Min - 1 + max);
                        Y_List.Add(oorLessMin);
                    }
                }
                X_List.Add(range.Min + max);
                Y_List.Add((int)Math.Round(le.GetY(range.Min)));
                X_List.Add(-1 + max);
                Y_List.Add((int)Math.Round(le.GetY(-1)));
            }
            else if (InputSignType == SignType.SignBit)
            {
                // SignBit magnitudes reach plus or minus (2^ValueBitCount - 1), and a negative
                // value is stored as its magnitude plus mid, the sign bit; in 16 bits, -3 is
                // stored as 32771.
                var absRange = new Range<int>(-(1 << ValueBitCount) + 1, (1 << ValueBitCount) - 1);
                int mid = 1 << (bitCount - 1);

                int tempY = (int)Math.Round(le.GetY(absRange.Min));
                _min = Math.Max(_min, tempY);
                tempY = (int)Math.Round(le.GetY(absRange.Max));
                _max = Math.Min(_max, tempY);
                if (range.Min < Int16.MinValue)
                    range.Min = Int16.MinValue;
                else if (range.Min > Int16.MaxValue)
                    range.Min = Int16.MaxValue;

                if (range.Max < Int16.MinValue)
                    range.Max = Int16.MinValue;
                else if (range.Max > Int16.MaxValue)
                    range.Max = Int16.MaxValue;

                oorLessMin = OutOfRangeValue((int)Math.Round(le.GetY(range.Min)));
                oorGreaterMax = OutOfRangeValue((int)Math.Round(le.GetY(range.Max)));
                X_List.Add(0);
                Y_List.Add((int)Math.Round(le.GetY(0)));
                if (OutOfRange && absRange.Max > range.Max)
                {
                    X_List.Add(range.Max);
                    Y_List.Add((int)Math.Round(le.GetY(range.Max)));
                    if (range.Max + 1 < absRange.Max)
                    {
                        X_List.Add(range.Max + 1);
                        Y_List.Add(oorGreaterMax);
                    }
                    X_List.Add(absRange.Max);
                    Y_List.Add(oorGreaterMax);
                }
                else
                {
                    X_List.Add(absRange.Max);
                    Y_List.Add((int)Math.Round(le.GetY(absRange.Max)));
                }

                // Counts the unused bits between the magnitude and the sign bit. Each point built
                // so far is copied, with the same output, for every nonzero pattern of those bits.
                // For example, bitCount 16 and ValueBitCount 13 leave two such bits, giving copies
                // OR-ed with 0x2000, 0x4000 and 0x6000.
                int possibleValues = (bitCount - 1) - ValueBitCount;
                int start_idx;
                if (possibleValues > 0)
                {
                    start_idx = X_List.Count;
                    for (int powercount = 1; powercount < (1 << possibleValues); powercount++)
                    {
                        for (int valcount = 0; valcount < start_idx; valcount++)
                        {
                            X_List.Add((powercount << ValueBitCount) | X_List[valcount]);
                            Y_List.Add(Y_List[valcount]);
                        }
                    }
                }

                // start_idx is reset here so the second copy pass repeats only the negative-side
                // points added below, not the copies made above.
                start_idx = X_List.Count;
                // The sign bit with zero magnitude, negative zero, gets the output at 0.
                X_List.Add(1 << (bitCount - 1));
                Y_List.Add((int)Math.Round(le.GetY(0)));
                if (OutOfRange && absRange.Min < range.Min)
                {
                    X_List.Add(Math.Abs(range.Min) + mid);
                    Y_List.Add((int)Math.Round(le.GetY(range.Min)));
                    if (range.Min - 1 > absRange.Min)
                    {
                        X_List.Add(Math.Abs(range.Min - 1) + mid);
                        Y_List.Add(oorLessMin);
                    }
                    X_List.Add(Math.Abs(absRange.Min) + mid);
                    Y_List.Add(oorLessMin);
                }
                else
                {
                    X_List.Add(Math.Abs(absRange.Min) + mid);
                    Y_List.Add((int)Math.Round(le.GetY(absRange.Min)));
                }
                if (possibleValues > 0)
                {
                    int end_idx = X_List.Count;
                    for (int powercount = 1; powercount < (1 << possibleValues); powercount++)
                    {
                        for (int valcount = start_idx; valcount < end_idx; valcount++)
                        {
                            X_List.Add((powercount << ValueBitCount) | X_List[valcount]);
                            Y_List.Add(Y_List[valcount]);
                        }
                    }
                }
            }
            // Points go in list order; ValidatePoints sorts them afterwards.
            _calib = new CalibPoint[X_List.Count];
            for (int i = 0; i < X_List.Count; i++)
            {
                _calib[i].In.Value = X_List[i];
                _calib[i].Out.Value = Y_List[i];
            }

            ValidatePoints(bitCount);
        }

        /// <summary>
        /// Replaces the table with explicit points. X holds inputs in the signed form of
        /// InputSignType, and Y holds display outputs, which are divided by Factor and rounded. The
        /// first and last points are taken as the lowest and highest, both for the out-of-range
        /// markers and for extending toward the raw limits. Inputs are then stored in their raw
        /// 16-bit encoding and handed to ValidatePoints.
        /// </summary>
        public void SetComplexPoints(double[] X, double[] Y, byte bitCount)
        {
            var pX = new System.Collections.Generic.List<int>();
            var pY = new System.Collections.Generic.List<int>();

            for (int i = 0; i < X.Length; i++)
            {
                pX.Add((int)Math.Round(X[i]));
                pY.Add((int)Math.Round(Y[i] / Factor));
            }

            // With OutOfRange set and no points, reading pY's last element throws
            // ArgumentOutOfRangeException.
            if (OutOfRange)
            {
                int oorGreaterMax = OutOfRangeValue(pY[pY.Count - 1]);
                int oorLessMin = OutOfRangeValue(pY[0]);

                // Limits of the signed input span per sign type. With bitCount 8: Unsigned is
                // 0..255 and Signed is -128..127; SignBit with ValueBitCount 7 gives -127..127.
                var endPoints = new Range<int>(0, 0);
                int max = (1 << bitCount) - 1;
                if (InputSignType == SignType.Unsigned)
                {
                    endPoints.Min = 0;
                    endPoints.Max = max;
                }
                else if (InputSignType == SignType.Signed)
                {
                    endPoints.Min = -(max / 2 + 1);
                    endPoints.Max = (max / 2);
                }
                else if (InputSignType == SignType.SignBit)
                {
                    max = (1 << (ValueBitCount + 1)) - 1;
                    endPoints.Min = -(max / 2);
                    endPoints.Max = (max / 2);
                }

                // add extra out of range points if requested
                if (pX[0] > endPoints.Min)
                {
                    pX.Insert(0, pX[0] - 1);
                    pY.Insert(0, oorLessMin);
                }
                if (pX[0] > endPoints.Min)
                {
                    pX.Insert(0, endPoints.Min);
                    pY.Insert(0, oorLessMin);
                }
                if (pX[pX.Count - 1] < endPoints.Max)
                {
                    pX.Add(pX[pX.Count - 1] + 1);
                    pY.Add(oorGreaterMax);
                }
                if (pX[pX.Count - 1] < endPoints.Max)
                {
                    pX.Add(endPoints.Max);
                    pY.Add(oorGreaterMax);
                }
            }

            int pointCount = pX.Count;
            // One extra slot holds negative zero: the sign bit alone, with output 0.
            if (InputSignType == SignType.SignBit)
                pointCount++;
            _calib = new CalibPoint[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                _calib[i] = new CalibPoint();
                if (InputSignType == SignType.SignBit && i == pointCount - 1)
                {
                    _calib[i].In.Value = (1 << (bitCount - 1));
                    _calib[i].Out.Value = 0;
                }
                else
                {
                    // Negative values that cannot be stored in 16 bits, and any value above 65535,
                    // make Convert.ToUInt16 throw OverflowException here.
                    pX[i] = (int)InputValueToUInt16(pX[i], bitCount);
                    _calib[i].In.Value = pX[i];
                    _calib[i].Out.Value = pY[i];
                }
            }

            ValidatePoints(bitCount);
        }

        /// <summary>
        /// Maps a signed input to its raw 16-bit form. Unsigned values pass through. Negatives gain
        /// 2^bitCount for Signed, or become magnitude plus the sign bit for SignBit, so in 16 bits
        /// -3 becomes 32771. Convert.ToUInt16 throws OverflowException when the result falls
        /// outside 0..65535, which includes any negative Unsigned value.
        /// </summary>
        private UInt16 InputValueToUInt16(int val, byte bitCount)
        {
            UInt16 retVal = (InputSignType != SignType.Unsigned && val < 0) ? (UInt16)0 : Convert.ToUInt16(val);
            if (InputSignType == SignType.Signed && val < 0)
            {
                // Negative signed values wrap, so for 16 bits -3 becomes 65533.
                retVal = Convert.ToUInt16(val + (1 << bitCount));
            }
            else if (InputSignType == SignType.SignBit && val < 0)
            {
                retVal = Convert.ToUInt16(Math.Abs(val) + (1 << (bitCount - 1)));
            }
            return retVal;
        }

        /// <summary>
        /// Inverse of InputValueToUInt16: values with the top bit of bitCount set become negative.
        /// In 16 bits, 65533 is -3 for Signed and 32771 is -3 for SignBit; Unsigned values and
        /// lower values pass through.
        /// </summary>
        private int UInt16ToInputValue(int val, byte bitCount)
        {
            int retVal = val;
            if (val >= (1 << (bitCount - 1)))
            {
                if (InputSignType == SignType.Signed)
                {
                    retVal = val - (1 << bitCount);
                }
                else if (InputSignType == SignType.SignBit)
                {
                    retVal = -(val - (1 << (bitCount - 1)));
                }
            }
            return retVal;
        }

        /// <summary>
        /// performs error correction and removes excess calibration points 
        /// as needed
        /// </summary>
        private void ValidatePoints(byte bitCount)
        {
            // An empty table is left as it is.
            if (_calib.Length == 0)
                return;

            // order sequentially
            int i, j;
            int pointCount = _calib.Length;
            int temp = 0;
            // Bubble sort of In/Out pairs by input read as unsigned 16-bit, so an input held as -1
            // sorts as 65535, after every nonnegative value.
            for (i = 0; i < pointCount; i++)
            {
                for (j = 0; j < pointCount - 1; j++)
                {
                    if ((ushort)_calib[j].In.Value > (ushort)_calib[j + 1].In.Value)
                    {
                        temp = _calib[j].In.Value;
                        _calib[j].In.Value = _calib[j + 1].In.Value;
                        _calib[j + 1].In.Value = temp;
                        temp = _calib[j].Out.Value;
                        _calib[j].Out.Value = _calib[j + 1].Out.Value;
                        _calib[j + 1].Out.Value = temp;
                    }
                }
            }

            // Walks neighbouring points. While more than two points remain, an exact duplicate of
            // its predecessor is removed and the same index is checked again. A gap wider than
            // Int16.MaxValue gets a point from GetIntermediateInteger, and the loop then steps
            // onto that point, so a gap that is still too wide is split again.
            var points = new System.Collections.Generic.List<CalibPoint>(_calib);

            // ensure each point difference doesn't exceed half the bits
            for (i = 0; i < points.Count - 1; i++)
            {
                if (points.Count > 2)
                {
                    if (points[i].Equals(points[i + 1]))
                    {
                        points.RemoveAt(i + 1);
                        i--;
                        continue;
                    }
                }

                if (Math.Abs(points[i + 1].In.Value - points[i].In.Value) > Int16.MaxValue)
                {
                    var midpoint = GetIntermediateInteger(points[i], points[i + 1], bitCount);
                    // The midpoint is inserted only when its input is below 0xFFFF.
                    if (midpoint.In.Value < INFIN)
                        points.Insert(i + 1, midpoint);
                }

            }

            _calib = points.ToArray();
        }

        /// <summary>
        /// Returns a point between p1 and p2 that lies on their line. The line is built on the
        /// signed input values, while the midpoint is taken on the raw values, so raw 0 and 40000
        /// give center 20000. Stepping down from the center toward p1, it takes the first input
        /// whose rounded output, joined with p1, reproduces the original slope and intercept
        /// exactly; if none does, it returns the center with its rounded output.
        /// </summary>
        private CalibPoint GetIntermediateInteger(CalibPoint p1, CalibPoint p2, byte bitCount)
        {
            int[] rawInputs = new int[]
            {
                p1.In.Value,
                p2.In.Value
            };

            int[] inputs = new int[]
            {
                UInt16ToInputValue(p1.In.Value, bitCount),
                UInt16ToInputValue(p2.In.Value, bitCount)
            };

            LinearEquation lin = new LinearEquation(inputs[0], p1.Out.Value, inputs[1], p2.Out.Value);

            CalibPoint point = new CalibPoint();
            int center = (rawInputs[0] + rawInputs[1]) / 2;
            inputs[1] = UInt16ToInputValue(center, bitCount);
            int output = (int)Math.Round(lin.GetY(inputs[1]));
            double slope = lin.Slope;
            double intercept = lin.Intercept;
            point.In.Value = center;
            point.Out.Value = output;

            // find the closest integer to the center the resolves to the same function
            for (; center > rawInputs[0] && center - rawInputs[0] < INFIN; center--)
            {
                inputs[1] = UInt16ToInputValue(center, bitCount);
                output = (int)Math.Round(lin.GetY(inputs[1]));
                // SetPoints changes lin itself, so after a miss the next guess is evaluated on the
                // refitted line, while the comparison still uses the saved slope and intercept.
                lin.SetPoints(inputs[0], p1.Out.Value, inputs[1], output);
                if (slope == lin.Slope && intercept == lin.Intercept)
                {
                    point.In.Value = center;
                    point.Out.Value = output;
                    break;
                }
            }

            return point;
        }

        /// <summary>
        /// Delegates to the current Units object.
        /// </summary>
        public System.Collections.Generic.List<UnitItem> GetUnitCollection()
        {
            return _units.GetUnitCollection();
        }

        /// <summary>
        /// Parse maps the type token through StringToScalingType; only AXPlusB omits the trailing A
        /// and B factors.
        /// </summary>
        public enum ScalingType
        {
            NoScale,
            AXPlusB,
            ABDivX,
            ADivX
        }

        /// <summary>
        /// How raw inputs encode negative values in this class: plain unsigned, two's complement,
        /// or a sign bit above ValueBitCount magnitude bits.
        /// </summary>
        public enum SignType
        {
            Unsigned,
            Signed,
            SignBit
        }

        /// <summary>
        /// Comparisons ignore case; unmatched text, including NO_SCALING, yields NoScale.
        /// </summary>
        private ScalingType StringToScalingType(string s)
        {
            if (String.Compare(s, _axplusb, true) == 0)
                return ScalingType.AXPlusB;
            if (String.Compare(s, _abdivx, true) == 0)
                return ScalingType.ABDivX;
            if (String.Compare(s, _adivx, true) == 0)
                return ScalingType.ADivX;
            return ScalingType.NoScale;
        }

        /// <summary>
        /// NoScale and any undefined enum value both write NO_SCALING.
        /// </summary>
        private string ScalingTypeToString(ScalingType type)
        {
            switch (type)
            {
                case ScalingType.ABDivX:
                    return _abdivx;
                case ScalingType.ADivX:
                    return _adivx;
                case ScalingType.AXPlusB:
                    return _axplusb;
                case ScalingType.NoScale:
                default:
                    return _noscale;
            }
        }

        /// <summary>
        /// Keyword that opens each scaling statement; Keyword() and IsKeyword compare against it.
        /// </summary>
        private static string _keyword = "SCALING";

        /// <summary>
        /// Leading whitespace is trimmed first, and the check is a prefix test, so any word that
        /// begins with the keyword also matches.
        /// </summary>
        public static bool IsStatement(string s)
        {
            return s.TrimStart(null).StartsWith(_keyword);
        }

        /// <summary>
        /// Returns 0 for an exact match and -1 otherwise.
        /// </summary>
        protected override int IsKeyword(string s)
        {
            if (!_keyword.Equals(s))
                return -1;
            return 0;
        }

        protected override string Keyword()
        {
            return _keyword;
        }

        /// <summary>
        /// Splits the scaling name into the channel (word characters or '%'), an optional '-', an
        /// optional factor such as 0.01, .1 or 5, and the rest as units text. SPEED-0.01KPH yields
        /// channel SPEED, factor 0.01 and units text KPH. A missing or unparsable factor becomes 1.
        /// </summary>
        private void DisassembleScalingName(string scalingName)
        {
            Regex r = new Regex(@"(?<cname>[\w%]+)-?(?<factor>0?\.?\d+)?(?<units>.+)?", RegexOptions.CultureInvariant);
            Match m = r.Match(scalingName);

            _cname = m.Groups["cname"].Value;
            string factorText = m.Groups["factor"].Value.Trim();
            if (string.IsNullOrEmpty(factorText) || !Double.TryParse(factorText, NumberStyles.Float, CultureInfo.InvariantCulture, out _factor))
                _factor = 1;
            _units = new Units(m.Groups["units"].Value);
        }

        /// <summary>
        /// Writes the factor back as text. Above 1 it gives the integer part (100 gives "100").
        /// Below 1 it gives a decimal with a single 1 in the place of the factor's leading digit,
        /// so 0.01 and 0.05 both give "0.01". Exactly 1 gives empty text.
        /// </summary>
        private string GetFactorString()
        {
            string factorString;
            if (_factor > 1)
            {
                factorString = ((int)_factor).ToString(CultureInfo.InvariantCulture);
            }
            else if (_factor < 1)
            {
                double x = _factor;
                int i = 0;
                while (x < 1)
                {
                    x *= 10;
                    i++;
                }
                factorString = String.Format("0.{0}", "1".PadLeft(i, '0'));
            }
            else
            {
                factorString = String.Empty;
            }
            return factorString;
        }

        /// <summary>
        /// Reverse of DisassembleScalingName. The '-' is written only when a factor or units
        /// follow, so factor 1 with no units gives just the channel name.
        /// </summary>
        public string AssembleScalingName()
        {
            string name = _cname;
            string units = _units.ToDefString();
            if (_factor != 1 || !String.IsNullOrEmpty(units))
                name += "-";

            name += GetFactorString();

            if (!String.IsNullOrEmpty(units))
                name += units;

            return name;
        }

        /// <summary>
        /// Token layout: 0 keyword, 1 scaling name, 2 type, 3 minimum, 4 maximum, 5 point count,
        /// then one input/output pair per point, then A and B for every type except AX+B. Name and
        /// type are stored before the later checks, so a false result can still leave them changed.
        /// A NoScale statement needs only five tokens and keeps the previous table.
        /// </summary>
        public override bool Parse(string s)
        {
            if (!base.Parse(s) || tokens.Length < 3)
                return false;

            DisassembleScalingName(tokens[1]);
            _type = StringToScalingType(tokens[2]);     // ScalingType

            if (tokens.Length < 5)
                return false;

            int pointCount = 0;
            if (!int.TryParse(tokens[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out _min) ||
                !int.TryParse(tokens[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out _max))
            {
                return false;
            }

            if (_type == ScalingType.NoScale)
                return true;

            if (tokens.Length < 6)
                return false;

            // scaling
            if (!int.TryParse(tokens[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out pointCount) || pointCount <= 0)
                return false;



            // Set only on the path that reads points; a NoScale statement leaves the previous
            // value.
            _signed = _min < 0;

            int tokenIndex = 6;
            // AX+B with 3 points needs 6 + 6 = 12 tokens, and AB/X with 2 points needs 6 + 4 + 2 =
            // 12.
            int tokenCount = tokenIndex + (pointCount * 2) + ((_type == ScalingType.AXPlusB) ? 0 : 2);

            if (tokens.Length < tokenCount)
                return false;

            int variableValue = 0;

            _calib = new CalibPoint[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                // A token that CalibPoint cannot parse is passed to _getVar; if that also fails,
                // parsing continues without returning false.
                if (!_calib[i].In.Parse(tokens[tokenIndex]) && _getVar != null && _getVar(tokens[tokenIndex], out variableValue))
                    _calib[i].In.Value = variableValue;
                if (!_calib[i].Out.Parse(tokens[tokenIndex + 1]) && _getVar != null && _getVar(tokens[tokenIndex + 1], out variableValue))
                    _calib[i].Out.Value = variableValue;
                tokenIndex += 2;
            }

            // True for the division types, because tokenCount includes their two factors, and
            // false for AX+B.
            if (tokenIndex < tokenCount)
            {
                if (!int.TryParse(tokens[tokenIndex], NumberStyles.Integer, CultureInfo.InvariantCulture, out _factorA) ||
                    !int.TryParse(tokens[tokenIndex + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out _factorB))
                {
                    return false;
                }
            }

            // Attribute text found in the comment is decoded into this item after the points are
            // read.
            if (ScalingAttribute.IsAttribute(this.Comment))
                ScalingAttribute.Decode(this);

            return true;
        }

        /// <summary>
        /// Piecewise-linear lookup over consecutive points in table order. It uses the first
        /// segment whose InRange accepts value; the first segment also serves values below the
        /// first input, and the last segment serves values above its own start. With points (0,0)
        /// and (100,50), -10 gives -5. An empty table throws "No calibration!", and a single point
        /// or no matching segment throws a bare Exception.
        /// </summary>
        private double AXPlusB(double value)
        {
            if (_calib.Length == 0)
                throw new Exception("No calibration!");

            for (int i = 0; i < _calib.Length - 1; i++)
            {
                LinearEquation segment = new LinearEquation(_calib[i].In.Value, _calib[i].Out.Value, _calib[i + 1].In.Value, _calib[i + 1].Out.Value);

                if ((i == 0 && value < _calib[i].In.Value)
                    || (i == _calib.GetUpperBound(0) - 1 && value > _calib[i].In.Value)
                    || segment.InRange(value))
                {
                    return segment.GetY(value);
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Same walk as AXPlusB, but over outputs, returning the input on the chosen segment. With
        /// points (0,0) and (100,50), output -5 lies below the first output and gives -10.
        /// </summary>
        private double BackAXPlusB(double value)
        {
            if (_calib.Length == 0)
                throw new Exception("No calibration!");

            for (int i = 0; i < _calib.Length - 1; i++)
            {
                LinearEquation segment = new LinearEquation(_calib[i].In.Value, _calib[i].Out.Value, _calib[i + 1].In.Value, _calib[i + 1].Out.Value);

                if ((i == 0 && value < _calib[i].Out.Value)
                    || (i == _calib.GetUpperBound(0) - 1 && value > _calib[i].Out.Value)
                    || segment.OutRange(value))
                {
                    return segment.GetX(value);
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Raw 0 and 0xFFFF skip the division and look up input 0. Otherwise the table is read at
        /// A*B/value, so A 10, B 100 and raw 50 look up 20. The product A*B is formed in int
        /// arithmetic before the division.
        /// </summary>
        private double ABDivX(double value)
        {
            if ((double)INFIN == value || 0.0 == value)
                return AXPlusB(0.0);

            return AXPlusB(_factorA * _factorB / value);
        }

        /// <summary>
        /// Inverse of ABDivX: a table back-lookup, then A*B divided by its result. A zero
        /// back-lookup throws DivideByZeroException, and the back-lookup runs twice.
        /// </summary>
        private double BackABDivX(double value)
        {
            if (BackAXPlusB(value) == 0.0)
                throw new DivideByZeroException();

            return _factorA * _factorB / BackAXPlusB(value);
        }

        /// <summary>
        /// Same guard as ABDivX; otherwise the table is read at A times the constant, divided by
        /// B*value.
        /// </summary>
        private double ADivX(double value)
        {
            if ((double)INFIN == value || 0.0 == value)
                return AXPlusB(0.0);

            return AXPlusB(_factorA * 11520.0 / (_factorB * value));
        }

        /// <summary>
        /// Inverse of ADivX, with the same zero check as BackABDivX.
        /// </summary>
        private double BackADivX(double value)
        {
            if (BackAXPlusB(value) == 0.0)
                throw new DivideByZeroException();

            return _factorA * 11520.0 / (_factorB * BackAXPlusB(value));
        }

        /// <summary>
        /// convert a raw value to a scaled value
        /// </summary>
        /// <param name="In"></param>
        /// <returns></returns>
        public double Scale(double In)
        {
            // NoScale returns In times _factor, and the other types multiply the table output by
            // _factor, so a table output of 250 with factor 0.1 gives 25.
            double output = In;
            switch (_type)
            {
                case ScalingType.ABDivX:
                    output = ABDivX(In);
                    break;

                case ScalingType.AXPlusB:
                    output = AXPlusB(In);
                    break;

                case ScalingType.ADivX:
                    output = ADivX(In);
                    break;
            }
            output *= _factor;
            return output;
        }

        /// <summary>
        /// create a string representing the scaled data
        /// </summary>
        /// <param name="raw">the raw data value</param>
        /// <param name="showUnits">format flag with or without units</param>
        /// <returns></returns>
        public string FormatScale(ushort raw, bool showUnits)
        {
            // For Signed, the raw word is read as a short, so 65535 becomes -1. The scaling cases
            // below are called with raw itself, so this reading reaches the result only for
            // NoScale.
            double output = raw;
            if (InputSignType == ScalingItem.SignType.Signed)
                output = (short)raw;
            switch (_type)
            {
                case ScalingType.ABDivX:
                    output = ABDivX(raw);
                    break;

                case ScalingType.AXPlusB:
                    output = AXPlusB(raw);
                    break;

                case ScalingType.ADivX:
                    output = ADivX(raw);
                    break;
            }

            output *= _factor;
            // Decimal places come from -log10(factor). 0.01 gives 2 digits, and 1 or more gives 0.
            int digits = Convert.ToInt32(Math.Max(0, -Math.Log10(_factor)));

            // The "F" format uses the current culture's decimal separator, and Units.ToString
            // supplies the unit text.
            return output.ToString("F" + digits.ToString())
                + (showUnits ? " " + Units.ToString() : string.Empty);
        }

        /// <summary>
        /// backup scaling from calibration to integer
        /// </summary>
        /// <param name="Out"></param>
        /// <returns></returns>
        public double BackScale(double Out)
        {
            // Divides by _factor before the inverse and rounds to the nearest integer, with halves
            // going to even. NoScale returns Out as given, with no division.
            double input = Out;
            switch (_type)
            {
                case ScalingType.ABDivX:
                    input = Math.Round(BackABDivX(Out / _factor));
                    break;

                case ScalingType.AXPlusB:
                    input = Math.Round(BackAXPlusB(Out / _factor));
                    break;

                case ScalingType.ADivX:
                    input = Math.Round(BackADivX(Out / _factor));
                    break;
            }
            return input;
        }

        public override string ToString()
        {
            // Writes the layout Parse reads. NoScale stops after the limits, an empty table writes
            // no point count, and the A and B factors follow for every type except AX+B.
            // ScalingAttribute.Encode is called just before Comment is appended.
            string s = String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}",
                Keyword(),
                AssembleScalingName(),
                ScalingTypeToString(_type),
                _min, _max);

            if (_type == ScalingType.NoScale)
                return s;

            if (_calib.Length != 0)
            {
                s += String.Format(CultureInfo.InvariantCulture,
                    " {0}", _calib.Length);
                foreach (var point in _calib)
                {
                    s += String.Format(CultureInfo.InvariantCulture,
                        " {0}", point);
                }
            }

            if (_type != ScalingType.AXPlusB)
            {
                s += String.Format(CultureInfo.InvariantCulture,
                    " {0} {1}", _factorA, _factorB);
            }

            ScalingAttribute.Encode(this);

            s += String.Format(CultureInfo.InvariantCulture,
                    " {0}", Comment);

            return s;
        }

        public object Clone()
        {
            // MemberwiseClone shares every reference. The table array and Units are then replaced
            // with new ones built from this item's, while the resolver delegate and strings stay
            // shared.
            ScalingItem si = this.MemberwiseClone() as ScalingItem;
            if (_calib != null)
            {
                si._calib = new CalibPoint[_calib.Length];
                Array.Copy(_calib, si._calib, _calib.Length);
            }
            if (_units != null)
                si._units = new Units(_units);

            return si;
        }

        #region Wheel Speed
        /// <summary>
        /// The circumference lives in the output of point 1, so at least two points are required.
        /// It is stored in whole millimetres or in tenths of an inch; 25.47 inches is stored as 254
        /// because the cast truncates.
        /// </summary>
        public void SetWheelCircumference(float circum)
        {
            if (GetWheelCircumferenceUnits() == UnitType.Millimeters)
                _calib[1].Out.Value = (int)circum;
            else
                _calib[1].Out.Value = (int)(circum * 10.0f);
        }

        /// <summary>
        /// Reverse of SetWheelCircumference; inch values come back in tenth steps, so 254 reads as
        /// 25.4.
        /// </summary>
        public float GetWheelCircumference()
        {
            if (GetWheelCircumferenceUnits() == UnitType.Millimeters)
                return _calib[1].Out.Value;
            else
                return (_calib[1].Out.Value / 10.0f);
        }

        /// <summary>
        /// Metric speed units mean millimetres. For miles per hour, the input of point 1 decides:
        /// one of its two accepted values is the one RescaleWheelSpeed writes for that unit in the
        /// millimetre case. All other units mean inches.
        /// </summary>
        public UnitType GetWheelCircumferenceUnits()
        {
            UnitType retVal;
            switch (_units.GetUnitType())
            {
                case UnitType.MetersPerSecond:
                case UnitType.KilometersPerHour:
                case UnitType.MillimetersPerSecond:
                case UnitType.CentimetersPerSecond:
                    retVal = UnitType.Millimeters;
                    break;
                case UnitType.MilesPerHour:
                    if (_calib[1].In.Value == 16090 || _calib[1].In.Value == 16093)
                        retVal = UnitType.Millimeters;
                    else
                        retVal = UnitType.Inches;
                    break;
                default:
                    retVal = UnitType.Inches;
                    break;
            }
            return retVal;
        }

        private void RescaleWheelSpeed(UnitType ut)
        {
            // Sets the input of point 1 and _factorB from a fixed table for the target speed unit.
            // The table is chosen by the circumference units of the current unit, because Rescale
            // changes the unit only afterwards. Targets not listed throw.
            UnitType circumferenceUnits = GetWheelCircumferenceUnits();
            if (circumferenceUnits == UnitType.Millimeters)
            {
                switch (ut)
                {
                    case UnitType.FeetPerSecond:
                        _calib[1].In.Value = 3048;
                        _factorB = 100;
                        break;
                    case UnitType.MillimetersPerSecond:
                        _calib[1].In.Value = 1;
                        _factorB = 10;
                        break;
                    case UnitType.CentimetersPerSecond:
                        _calib[1].In.Value = 1;
                        _factorB = 100;
                        break;
                    case UnitType.InchesPerSecond:
                        _calib[1].In.Value = 254;
                        _factorB = 100;
                        break;
                    case UnitType.MetersPerSecond:
                        _calib[1].In.Value = 1000;
                        _factorB = 10;
                        break;
                    case UnitType.MilesPerHour:
                        _calib[1].In.Value = 16093;
                        _factorB = 360;
                        break;
                    case UnitType.KilometersPerHour:
                        _calib[1].In.Value = 10000;
                        _factorB = 360;
                        break;
                    default:
                        throw new Exception("Rescale not supported");
                }
            }
            else if (circumferenceUnits == UnitType.Inches)
            {
                switch (ut)
                {
                    case UnitType.FeetPerSecond:
                        _calib[1].In.Value = 12;
                        _factorB = 10;
                        break;
                    case UnitType.MillimetersPerSecond:
                        _calib[1].In.Value = 39;
                        _factorB = 10000;
                        break;
                    case UnitType.CentimetersPerSecond:
                        _calib[1].In.Value = 394;
                        _factorB = 10000;
                        break;
                    case UnitType.InchesPerSecond:
                        _calib[1].In.Value = 1;
                        _factorB = 10;
                        break;
                    case UnitType.MetersPerSecond:
                        _calib[1].In.Value = 394;
                        _factorB = 100;
                        break;
                    case UnitType.MilesPerHour:
                        _calib[1].In.Value = 6336;
                        _factorB = 3600;
                        break;
                    case UnitType.KilometersPerHour:
                        _calib[1].In.Value = 3937;
                        _factorB = 3600;
                        break;
                    default:
                        throw new Exception("Rescale not supported");
                }
            }
        }
        #endregion

        /// <summary>
        /// gets the picture format for the scaling factor
        /// </summary>
        /// <returns></returns>
        public string GetPictureFormatString()
        {
            // Builds a digit mask for display from the digit count of the larger of |_min| and
            // _max. The factor's decimals move after a point, or its extra zeros are added as
            // digits. _max 12345 with factor 0.01 gives "##0.00" (or "-##0.00" when signed), and
            // _max 50 with factor 10 gives "##0".
            StringBuilder sb = new StringBuilder();
            string factorString = GetFactorString();
            int absMaxValue = _max;
            if (Math.Abs(_min) > absMaxValue)
                absMaxValue = Math.Abs(_min);
            int digits = absMaxValue.ToString(CultureInfo.InvariantCulture).Length;
            int deciDigits = 0;
            if (_factor < 1)
            {
                deciDigits = factorString.Length - 2;
                digits -= deciDigits;
            }
            else if (_factor > 1)
                digits += factorString.Length - 1;

            if (digits > 1)
                sb.Append('#', digits - 1);
            sb.Append('0');
              if (_signed)
                sb.Insert(0, "-");
            if (deciDigits > 0)
            {
                sb.Append('.');
                sb.Append('0', deciDigits);
            }

            return sb.ToString();
        }

        /// <summary>
        /// gets the picture format from scaling information
        /// </summary>
        /// <param name="oldPicture">old picture used to ensure preserve picture length</param>
        /// <returns></returns>
        public string GetPicture(string oldPicture)
        {
            // Keeps the old picture's length. Everything up to the last '_' is kept as a prefix,
            // and underscores fill the gap. When the new mask is too long, the prefix is cut short
            // and ends in '_': old "AB_CD_####0" with mask "##0.00" gives "AB_C_##0.00".
            string pictureString = GetPictureFormatString();
            // string should have structure "_C-ID_FCTRPC-EU"
            string sc_id = oldPicture.Substring(0, oldPicture.LastIndexOf('_') + 1);
            int leftOverChars = oldPicture.Length - sc_id.Length - pictureString.Length;

            // preserve prior length
            if (leftOverChars < 0)
                pictureString = pictureString.Insert(0, sc_id.Substring(0, Math.Max(0, sc_id.Length + leftOverChars - 1)) + "_");
            else
            {
                pictureString = pictureString.Insert(0, new string('_', leftOverChars));
                pictureString = pictureString.Insert(0, sc_id);
            }

            return pictureString;
        }

        /// <summary>
        /// rescales a calibration point set to the new unit
        /// </summary>
        /// <param name="ut">the new unit</param>
        public void Rescale(UnitType ut)
        {
            // Only units of the same quantity are accepted; NoScale items keep their unit and
            // factor.
            if (!_units.IsUnitQuantity(ut))
                throw new Exception("Cannot rescale due to quantity mismatch");
            if (_type == ScalingType.NoScale)
                return;

            // The limits are converted from display values before any table change.
            double Min = _units.Convert(ut, MinOutValue);
            double Max = _units.Convert(ut, MaxOutValue);
            double newFactor = 1.0;
            // The factor is chosen so the converted min and max fit in 16 bits (Int16 when
            // signed). Later calls only move it toward 1, within the first result, which comes
            // from the maximum when the minimum is 0.
            AdjustFactor(Min != 0 ? Min : Max, ref newFactor, true);
            AdjustFactor(Max, ref newFactor, false);

            double[] outlist = new double[_calib?.Length ?? 0];
            if (_type != ScalingType.NoScale)
            {
                // Wheel-speed case: an AB/X velocity item with two points, for any target except
                // knots, is rescaled by rewriting point 1's input and _factorB instead of
                // converting outputs.
                if (_type == ScalingType.ABDivX
                    && _units.IsQuantity(QuantityType.Velocity)
                    && _calib.Length == 2
                    && ut != UnitType.Knots)
                {
                    RescaleWheelSpeed(ut);
                    // A factor above 1 is folded into _factorB by integer division, so 10 turns
                    // 360 into 36; otherwise the factor is set to 1.
                    if (newFactor > 1)
                        _factorB = _factorB / (int)newFactor;
                    else
                        newFactor = 1;
                }
                else
                {
                    int i;
                    for (i = 0; i < _calib.Length; i++)
                    {
                        // Each output is converted from its display value, and each may move the
                        // factor as AdjustFactor allows. Dividing waits for the second loop so
                        // that every point uses the final factor.
                        outlist[i] = _units.Convert(ut, _calib[i].Out.Value * _factor);
                        AdjustFactor(outlist[i], ref newFactor, false);
                    }

                    for (i = 0; i < outlist.Length; i++)
                    {
                        _calib[i].Out.Value = (int)Math.Round(outlist[i] / newFactor);
                    }
                }
            }
            // _min and _max are recomputed from the converted limits with the final factor, before
            // the unit changes and the name is rebuilt.
            _factor = newFactor;
            _min = (int)Math.Round(Min / newFactor);
            _max = (int)Math.Round(Max / newFactor);

            _units.SetUnit(ut);

            // Reassembles the BaseItem name so it carries the new factor and unit text.
            Name = AssembleScalingName();
        }

        /// <summary>
        /// adjust the factor as required
        /// </summary>
        /// <param name="value"></param>
        /// <param name="factor"></param>
        /// <param name="first"></param>
        private void AdjustFactor(double value, ref double factor, bool first)
        {
            // Moves the factor by powers of ten until |value / factor| is at most the limit (32767
            // when signed, 65535 otherwise), giving the finest step that still fits. From factor
            // 1, value 500 goes to 0.1, 0.01 and 0.001, then back to 0.01, where it becomes 50000.
            // A zero value leaves the factor unchanged. On a call that is not first, a result at
            // or below 1 is raised to the previous factor if that was larger, and a result above 1
            // is lowered to it if that was smaller.
            var oldFactor = factor;
            if (value != 0)
            {
                var limit = _signed ? (int)Int16.MaxValue : UInt16.MaxValue;
                while (Math.Abs(value / factor) < limit)
                    factor = factor / 10;
                while (Math.Abs(value / factor) > limit)
                    factor = factor * 10;
            }

            if (first == false)
            {
                if (factor <= 1)
                    factor = Math.Max(factor, oldFactor);
                else
                    factor = Math.Min(factor, oldFactor);
            }
        }
    }
}
