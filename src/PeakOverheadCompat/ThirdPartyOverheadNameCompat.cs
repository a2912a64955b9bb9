/*
 * Extends the mod's class-name prefix to overhead names that other mods draw. Tick does a one-time
 * reflection scan, patches each matching method with Postfix and records in NameFields which field
 * holds that method's PlayerName array. Postfix then uses the recorded field to find the name
 * slot, map it to its player's ActorNumber and prepend the class name from HostClassManager.
 * NameFields is the only state the two share, so Postfix ignores any method the scan did not
 * record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RollOfTheScout;

namespace PeakOverheadCompat
{
    /// <summary>
    /// 第三方头顶名兼容：另一个模组若用自己的「*PlayerNames」组件代替游戏画头顶名
    /// （声明了与游戏 UIPlayerNames 同名、首个参数为序号的 UpdateOverheadName，并持有 PlayerName[] 名牌数组），
    /// 就给该方法挂一次后缀，按玩家 ActorNumber 补上「【职业】」前缀。
    /// 每个 Harmony 实例只在第一次 Tick 时扫描一次程序集（只看引用了游戏程序集的），之后每帧直接返回。
    /// </summary>
    public static class ThirdPartyOverheadNameCompat
    {
        /// <summary>
        /// A different Harmony instance starts a new scan, and a rescan writes over the NameFields
        /// entries for the methods it finds again.
        /// </summary>
        private static Harmony _scannedFor;
        private static readonly Dictionary<MethodBase, FieldInfo> NameFields = new Dictionary<MethodBase, FieldInfo>();

        public static void Tick(Harmony harmony)
        {
            if (harmony == null || harmony == _scannedFor)
            {
                return;
            }
            _scannedFor = harmony;
            try
            {
                Assembly game = typeof(UIPlayerNames).Assembly;
                string gameName = game.GetName().Name;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Skips the game, this mod, dynamic assemblies and any assembly that does not
                    // reference the game by name, since only the rest can declare methods using
                    // UIPlayerNames or PlayerName.
                    if (asm == game || asm == typeof(ThirdPartyOverheadNameCompat).Assembly || asm.IsDynamic
                        || !asm.GetReferencedAssemblies().Any(n => n.Name == gameName))
                    {
                        continue;
                    }
                    foreach (Type type in AccessTools.GetTypesFromAssembly(asm))
                    {
                        // Uses an ordinal suffix test: a type named ModPlayerNames passes, but
                        // PlayerNamesHelper does not.
                        if (type == null || !type.Name.EndsWith("PlayerNames", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        MethodInfo method = AccessTools.DeclaredMethod(type, nameof(UIPlayerNames.UpdateOverheadName));
                        // Only fields declared on the type itself count, and the first
                        // PlayerName[] field found is used.
                        FieldInfo names = AccessTools.GetDeclaredFields(type).FirstOrDefault(f => f.FieldType == typeof(PlayerName[]));
                        if (method == null || method.IsStatic || names == null)
                        {
                            continue;
                        }
                        ParameterInfo[] ps = method.GetParameters();
                        // An int first parameter is required because Postfix casts __args[0] to
                        // int as the slot index, and instance methods are required because Postfix
                        // reads the field from __instance.
                        if (ps.Length == 0 || ps[0].ParameterType != typeof(int))
                        {
                            continue;
                        }
                        NameFields[method] = names;
                        harmony.Patch(method, postfix: new HarmonyMethod(typeof(ThirdPartyOverheadNameCompat), nameof(Postfix)));
                        Plugin.Log.LogInfo($"[RollOfTheScout] 第三方头顶名兼容：已挂接 {type.FullName}.{method.Name}");
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 第三方头顶名兼容·扫描异常：{ex.Message}");
            }
        }

        private static void Postfix(object __instance, object[] __args, MethodBase __originalMethod)
        {
            try
            {
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null || !ModConfig.General.NamePrefix.Value || __instance == null
                    || !NameFields.TryGetValue(__originalMethod, out FieldInfo field))
                {
                    return;
                }
                int index = (int)__args[0];
                PlayerName[] names = field.GetValue(__instance) as PlayerName[];
                // An index outside the array, a missing array or an empty slot gives null here,
                // and the call then ends at the owner check.
                PlayerName pn = names != null && index >= 0 && index < names.Length ? names[index] : null;
                CharacterInteractible interactable = pn != null ? pn.characterInteractable : null;
                Character character = interactable != null ? interactable.character : null;
                Photon.Realtime.Player owner = character != null && character.photonView != null ? character.photonView.Owner : null;
                if (owner == null || pn.text == null)
                {
                    return;
                }
                string className = manager.GetLocalClassNameByActor(owner.ActorNumber);
                if (string.IsNullOrEmpty(className))
                {
                    return;
                }
                // 第三方模组写什么名字都保留，只在前面补一次前缀。
                string prefix = "【" + className + "】";
                string text = pn.text.text ?? string.Empty;
                // Keeps the prefix from stacking when the other mod calls the method again on text
                // that already has it, so 【X】Name stays 【X】Name instead of becoming 【X】【X】Name.
                if (!text.Contains(prefix))
                {
                    pn.text.text = prefix + text;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 第三方头顶名兼容·异常：{ex.Message}");
            }
        }
    }
}
