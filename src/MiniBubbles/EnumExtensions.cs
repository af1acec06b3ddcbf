using System;
using UnityEngine;

namespace MiniBubbles
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns a random <see cref="Enum"/> constant which the <see cref="Type"/> object represents.
        /// </summary>
        /// <typeparam name="TEnum">The <see cref="Enum"/> for which you wish to receive a random value.</typeparam>
        /// <returns>A random <see cref="Enum"/> constant which the <see cref="Type"/> object represents.</returns>
        public static TEnum GetEnumRandomValue<TEnum>() where TEnum : struct
        {
            var enumValues = Enum.GetValues(typeof(TEnum));
        
            // Range with int arguments excludes its upper bound, so every index from 0 to Length-1
            // can be picked. Enums with duplicate values appear once per named constant.
            int randomIndex = UnityEngine.Random.Range(0, enumValues.Length);
        
            return (TEnum) enumValues.GetValue(randomIndex);
        }
    }
}
