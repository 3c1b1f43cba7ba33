using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace LethalGearLeveling.Patches
{
    // Transpiler step shared by the gear patches: after each load of one of a method's vanilla constants,
    // loads the item that scale(float vanilla, item) takes (`this`, the coroutine's owner or a parameter)
    // and calls it for the levelled value.
    internal static class VanillaConstants
    {
        public static IEnumerable<CodeInstruction> Scale(IEnumerable<CodeInstruction> instructions, MethodBase original,
            MethodInfo scale, params float[] constants)
        {
            Type itemType = scale.GetParameters()[1].ParameterType;
            int argument = Array.FindIndex(original.GetParameters(), p => itemType.IsAssignableFrom(p.ParameterType)) + 1;
            FieldInfo owner = AccessTools.GetDeclaredFields(original.DeclaringType).FirstOrDefault(f => f.Name.EndsWith("__this"));

            int found = 0;
            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;
                if (instruction.opcode == OpCodes.Ldc_R4 && constants.Contains((float)instruction.operand))
                {
                    found++;
                    yield return CodeInstruction.LoadArgument(argument);
                    if (argument == 0 && owner != null)
                    {
                        yield return new CodeInstruction(OpCodes.Ldfld, owner);
                    }
                    yield return new CodeInstruction(OpCodes.Call, scale);
                }
            }
            if (found < constants.Length)
            {
                Plugin.logger.LogWarning($"Found {found} of {string.Join(", ", constants)} in {original.DeclaringType.Name}; {scale.Name} may be off");
            }
        }
    }
}
