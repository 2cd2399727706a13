using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace SetUpSkills
{
    // ---- Hand rolled IL matching ------------------------------------------
    //
    // Finds float constants in a method body by their value and replaces each
    // one with a call that reads the configured value by key. Matching by value
    // rather than by IL offset keeps working across most game updates, and
    // every miss is reported in the log.
    public static class ILTools
    {
        // Constants are compared within a small tolerance rather than exactly.
        private const float Epsilon = 0.0001f;

        /// <summary>
        /// Only ldc.r4 with a float operand counts. Doubles and values computed at runtime never
        /// match.
        /// </summary>
        private static bool IsConst(CodeInstruction ins, float value)
        {
            if (ins.opcode != OpCodes.Ldc_R4 || !(ins.operand is float f))
                return false;

            float d = f - value;
            if (d < 0f)
                d = -d;

            // Example: 0.33 matches any operand between 0.3299 and 0.3301, so two different
            // vanilla constants that close together would both match.
            return d < Epsilon;
        }

        /// <summary>
        /// The patched code pushes a float where the constant was. ByKey must therefore take one
        /// string and return float, so the evaluation stack stays the same.
        /// </summary>
        private static readonly MethodInfo ByKey =
            AccessTools.Method(typeof(Tuning), nameof(Tuning.ByKey), new[] { typeof(string) });

        // Replaces the constant with Tuning.ByKey(key). The replacement takes over
        // the original's labels and exception blocks, so jumps that landed on the
        // constant land on the new load.
        private static void Swap(List<CodeInstruction> list, int i, string key)
        {
            CodeInstruction orig = list[i];
            CodeInstruction repl = new CodeInstruction(OpCodes.Ldstr, key);
            // Without copying the labels, any branch that targets the constant would point at an
            // instruction that is no longer in the list.
            repl.labels.AddRange(orig.labels);
            repl.blocks.AddRange(orig.blocks);
            list[i] = repl;
            list.Insert(i + 1, new CodeInstruction(OpCodes.Call, ByKey));
        }

        // ---------------------------------------------------------------------
        // Replaces every load of a constant with the named value.
        public static List<CodeInstruction> ReplaceConst(
            IEnumerable<CodeInstruction> input, string where, float value, string key)
        {
            List<CodeInstruction> list = new List<CodeInstruction>(input);
            int found = 0;

            for (int i = 0; i < list.Count; i++) {
                if (IsConst(list[i], value)) {
                    Swap(list, i, key);
                    // Swap turned one instruction into two, so this skips past the new call.
                    i++; // skip the inserted Call
                    found++;
                }
            }

            Report(where, key, found);
            return list;
        }

        // ---------------------------------------------------------------------
        // Replaces two adjacent constants, such as the two ends of a Lerp, with
        // their named values.
        public static List<CodeInstruction> ReplaceLerpPair(
            IEnumerable<CodeInstruction> input, string where, float a, float b, string keyA, string keyB)
        {
            List<CodeInstruction> list = new List<CodeInstruction>(input);
            int found = 0;

            // The loop stops one short of the end so that i + 1 is always in range.
            for (int i = 0; i < list.Count - 1; i++) {
                if (IsConst(list[i], a) && IsConst(list[i + 1], b)) {
                    // Second first, so the first index stays valid.
                    Swap(list, i + 1, keyB);
                    Swap(list, i, keyA);
                    // The matched pair is now four instructions. Adding 3 here, plus the loop's
                    // own increment, resumes the search right after them.
                    i += 3;
                    found++;
                }
            }

            Report(where, keyA + " / " + keyB, found);
            return list;
        }

        /// <summary>
        /// Expects exactly one match per patch. Zero means the effect stays vanilla. More than one
        /// means other uses of the same value were changed too.
        /// </summary>
        private static void Report(string where, string key, int found)
        {
            if (found == 0) {
                BepInExPlugin.Warn("Transpiler on " + where + " found no constant to replace for " +
                    key + ". That effect stays at vanilla values; the game was probably updated.");
            }
            else if (found > 1) {
                BepInExPlugin.Warn("Transpiler on " + where + " replaced " + found + " constants for " +
                    key + ", expected 1. Check the result in game.");
            }
            else {
                BepInExPlugin.Dbgl("Transpiler on " + where + " patched " + key + ".");
            }
        }
    }
}
