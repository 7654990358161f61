/*
 * Models a ten-band graphic equalizer as an on/off flag plus one float gain per band, from 31 Hz
 * to 16 kHz. Json.NET reads and writes it with the band frequencies as the keys. It can be built
 * empty for deserialization, from explicit values, or as a field-by-field copy of another
 * instance. Equals and GetHashCode both cover the flag and all ten bands, so instances work as
 * value keys in hashed collections and can be compared to detect a changed setting.
 */
using Newtonsoft.Json;
using System;

namespace QuaraTix.Models.AudioSettings
{
    public class Equalizer
    {
        public Equalizer() { }

        /// <summary>
        /// The arguments are assigned in band order from lowest to highest frequency. Passing gains
        /// in the wrong position silently sets the wrong band, because every band has the same
        /// float type.
        /// </summary>
        public Equalizer(bool isEnabled,
            float thirtyOneHz,
            float sixtyTwoHz,
            float oneHundredTwentyFiveHz,
            float twoHundredFiftyHz,
            float fiveHundredHz,
            float onekHz,
            float twokHz,
            float fourkHz,
            float eightkHz,
            float sixteenkHz)
        {
            IsEnabled = isEnabled;
            ThirtyOneHz = thirtyOneHz;
            SixtyTwoHz = sixtyTwoHz;
            OneHundredTwentyFiveHz = oneHundredTwentyFiveHz;
            TwoHundredFiftyHz = twoHundredFiftyHz;
            FiveHundredHz = fiveHundredHz;
            OnekHz = onekHz;
            TwokHz = twokHz;
            FourkHz = fourkHz;
            EightkHz = eightkHz;
            SixteenkHz = sixteenkHz;
        }

        /// <summary>
        /// Makes a separate copy, so later changes to the copy leave the source unchanged. All
        /// fields are value types, so nothing is shared between the two. A null source throws
        /// instead of producing a default equalizer.
        /// </summary>
        public Equalizer(Equalizer other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            IsEnabled = other.IsEnabled;
            ThirtyOneHz = other.ThirtyOneHz;
            SixtyTwoHz = other.SixtyTwoHz;
            OneHundredTwentyFiveHz = other.OneHundredTwentyFiveHz;
            TwoHundredFiftyHz = other.TwoHundredFiftyHz;
            FiveHundredHz = other.FiveHundredHz;
            OnekHz = other.OnekHz;
            TwokHz = other.TwokHz;
            FourkHz = other.FourkHz;
            EightkHz = other.EightkHz;
            SixteenkHz = other.SixteenkHz;
        }

        /// <summary>
        /// With the enabled flag false the gains are still kept and still take part in equality.
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The JSON keys are plain frequency strings such as 31Hz or 1000Hz, not the property
        /// names. Renaming a property is therefore safe for serialization, but changing a key
        /// breaks reading existing JSON.
        /// </summary>
        [JsonProperty("31Hz")]
        public float ThirtyOneHz { get; set; }

        [JsonProperty("62Hz")]
        public float SixtyTwoHz { get; set; }

        [JsonProperty("125Hz")]
        public float OneHundredTwentyFiveHz { get; set; }

        [JsonProperty("250Hz")]
        public float TwoHundredFiftyHz { get; set; }

        [JsonProperty("500Hz")]
        public float FiveHundredHz { get; set; }

        [JsonProperty("1000Hz")]
        public float OnekHz { get; set; }

        [JsonProperty("2000Hz")]
        public float TwokHz { get; set; }

        [JsonProperty("4000Hz")]
        public float FourkHz { get; set; }

        [JsonProperty("8000Hz")]
        public float EightkHz { get; set; }

        [JsonProperty("16000Hz")]
        public float SixteenkHz { get; set; }

        /// <summary>
        /// Folds the flag and all ten gains in the same order that IsEqual checks them, so two
        /// equalizers that compare equal always hash the same. float.GetHashCode is consistent with
        /// float.Equals, including for NaN.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -748154854;
            hashCode = hashCode * -1521134295 + IsEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + ThirtyOneHz.GetHashCode();
            hashCode = hashCode * -1521134295 + SixtyTwoHz.GetHashCode();
            hashCode = hashCode * -1521134295 + OneHundredTwentyFiveHz.GetHashCode();
            hashCode = hashCode * -1521134295 + TwoHundredFiftyHz.GetHashCode();
            hashCode = hashCode * -1521134295 + FiveHundredHz.GetHashCode();
            hashCode = hashCode * -1521134295 + OnekHz.GetHashCode();
            hashCode = hashCode * -1521134295 + TwokHz.GetHashCode();
            hashCode = hashCode * -1521134295 + FourkHz.GetHashCode();
            hashCode = hashCode * -1521134295 + EightkHz.GetHashCode();
            hashCode = hashCode * -1521134295 + SixteenkHz.GetHashCode();
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so a subclass instance never equals a base
            // Equalizer even when every value agrees.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return IsEqual((Equalizer)obj);
        }

        /// <summary>
        /// Returns true only when the flag and all ten gains match exactly. float.Equals uses no
        /// tolerance, so 0.1f and a computed 0.10000001f differ. However, NaN is treated as equal
        /// to NaN.
        /// </summary>
        private bool IsEqual(Equalizer equalizer)
        {
            if (IsEnabled.Equals(equalizer.IsEnabled))
            {
                if (ThirtyOneHz.Equals(equalizer.ThirtyOneHz))
                {
                    if (SixtyTwoHz.Equals(equalizer.SixtyTwoHz))
                    {
                        if (OneHundredTwentyFiveHz.Equals(equalizer.OneHundredTwentyFiveHz))
                        {
                            if (TwoHundredFiftyHz.Equals(equalizer.TwoHundredFiftyHz))
                            {
                                if (FiveHundredHz.Equals(equalizer.FiveHundredHz))
                                {
                                    if (OnekHz.Equals(equalizer.OnekHz))
                                    {
                                        if (TwokHz.Equals(equalizer.TwokHz))
                                        {
                                            if (FourkHz.Equals(equalizer.FourkHz))
                                            {
                                                if (EightkHz.Equals(equalizer.EightkHz))
                                                {
                                                    if (SixteenkHz.Equals(equalizer.SixteenkHz))
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
