/*
 * Keeps a per-class-name counter in a static dictionary. AddExample increments a name's counter
 * and RemoveExample decrements it. PrintExampleStatistics writes every counter to the log, highest
 * first. A counter never drops below zero. Removing a name that was never added does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class ExampleStatistics
    {
        private static Dictionary<String, int> _ClassNames;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ExampleStatistics()
        {
            _ClassNames = new Dictionary<string, int>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PrintExampleStatistics()
        {
            // Sorting by count puts the classes with the most live entries at the top of the log.
            var kvs = _ClassNames.OrderByDescending(key => key.Value);

            foreach (var kv in kvs)
            {
                // Logged under module "ExampleStatistics", with the class name in the method slot
                // and the count as text.
                AppLog.Log("ExampleStatistics", kv.Key, kv.Value.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddExample(String strClassName)
        {
            bool blnExist = _ClassNames.TryGetValue(strClassName, out int inAmount);
            if (blnExist)
            {
                inAmount++;
                _ClassNames[strClassName] = inAmount;
            }
            else
            {
                inAmount = 1;
                _ClassNames.Add(strClassName, inAmount);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveExample(String strClassName)
        {
            bool blnExist = _ClassNames.TryGetValue(strClassName, out int inAmount);
            if (blnExist)
            {
                // At zero the entry is kept rather than deleted, so printing still lists it with a
                // count of 0.
                if (inAmount > 0)
                {
                    inAmount--;

                    _ClassNames[strClassName] = inAmount;
                }
            }
        }
    }
}
