/*
 * Holds one scale reading: the value, its stability, net or gross type and unit, with Unknown for
 * anything the source did not report. Drivers hand out copies made by Clone, and ScaleControl uses
 * Equals to decide whether a reading changed.
 */
using System;

namespace JalteTo.ScaleLib.Scale {
    public class WeightInfo : ICloneable
    {
        public decimal Weight { get; set; }
        public StableState StableState { get; set; }
        public WeightType WeightType { get; set; }
        public WeightUnit WeightUnit { get; set; }

        public WeightInfo() {
            Weight = 0.0m;
            StableState = StableState.Unknown;
            WeightType = WeightType.Unknown;
            WeightUnit = WeightUnit.Unknown;
        }

        public WeightInfo(decimal weight) {
            Weight = weight;
            StableState = StableState.Unknown;
            WeightType = WeightType.Unknown;
            WeightUnit = WeightUnit.Unknown;
        }

        /// <summary>
        /// The isStable argument sets StableState; type and unit stay Unknown.
        /// </summary>
        public WeightInfo(decimal weight, StableState isStable) {
            Weight = weight;
            StableState = isStable;
            WeightType = WeightType.Unknown;
            WeightUnit = WeightUnit.Unknown;
        }

        /// <summary>
        /// Copies every field, so the copy and the original can change independently.
        /// </summary>
        public object Clone() {
            return new WeightInfo {
                Weight = Weight,
                StableState = StableState,
                WeightType = WeightType,
                WeightUnit = WeightUnit
            };
        }

        /// <summary>
        /// All four fields must match, and weights compare as decimals, so 1.5m and 1.50m are
        /// equal. Only WeightInfo arguments are expected: the cast throws for any other type.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }

            var other = (WeightInfo)obj;
            
            return Weight == other.Weight &&
                StableState == other.StableState &&
                WeightType == other.WeightType &&
                WeightUnit == other.WeightUnit;
        }

        public override string ToString()
        {
            return string.Format(
                "WeightInfo[{0}; {1}; {2}; {3}]", 
                Weight, WeightUnit, StableState, WeightType);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
