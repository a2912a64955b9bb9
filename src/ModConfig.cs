/*
 * Binds every setting of the mod to one BepInEx ConfigFile and exposes the results through static
 * per-group objects. The group objects are created when ModConfig is first touched, but their
 * ConfigEntry properties stay null until Initialize runs. Initialize stores the file and prepares
 * localization. It then calls each group's Initialize in a fixed order, and every group binds its
 * entries through BindL. BindL translates the Chinese section, key and description and records
 * each translated section name the first time it is seen. After all binds the file is saved, and
 * the recorded section order is handed to ConfigFileOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace RollOfTheScout
{
    /// <summary>
    /// 全局与各职业配置。所有 ConfigEntry 都在这里集中绑定，
    /// 便于管理员直接编辑 BepInEx/config/com.zenredor.RollOfTheScout.cfg。
    /// </summary>
    public static partial class ModConfig
    {
        /// <summary>
        /// Assigned only inside Initialize, so it is null until that call. Code in this assembly
        /// can read it afterwards to reach the same ConfigFile that every entry was bound to.
        /// </summary>
        internal static ConfigFile File { get; private set; }

        /// <summary>
        /// These group instances exist as soon as the class is initialized, and the setters are
        /// never called again in this class. Callers may cache a group reference, but its entry
        /// properties are null until the group's Initialize has bound them.
        /// </summary>
        public static GeneralConfig General { get; private set; } = new GeneralConfig();
        public static ExplorerConfig Explorer { get; private set; } = new ExplorerConfig();
        public static LeaderConfig Leader { get; private set; } = new LeaderConfig();
        public static LogisticianConfig Logistician { get; private set; } = new LogisticianConfig();
        public static DoctorConfig Doctor { get; private set; } = new DoctorConfig();
        public static AssassinConfig Assassin { get; private set; } = new AssassinConfig();
        public static PandoraConfig Pandora { get; private set; } = new PandoraConfig();
        public static NecromancerConfig Necromancer { get; private set; } = new NecromancerConfig();
        public static MConfig M { get; private set; } = new MConfig();
        public static SavageConfig Savage { get; private set; } = new SavageConfig();
        public static ScoutConfig Scout { get; private set; } = new ScoutConfig();
        public static StandardBearerConfig StandardBearer { get; private set; } = new StandardBearerConfig();
        public static DancerConfig Dancer { get; private set; } = new DancerConfig();
        public static VeltavanConfig Veltavan { get; private set; } = new VeltavanConfig();
        public static SaintConfig Saint { get; private set; } = new SaintConfig();
        public static MageConfig Mage { get; private set; } = new MageConfig();
        public static ChallengerConfig Challenger { get; private set; } = new ChallengerConfig();
        public static MasterChefConfig MasterChef { get; private set; } = new MasterChefConfig();
        public static CookConfig Cook { get; private set; } = new CookConfig();
        public static PacifistConfig Pacifist { get; private set; } = new PacifistConfig();
        public static HamsterConfig Hamster { get; private set; } = new HamsterConfig();
        public static FirefighterConfig Firefighter { get; private set; } = new FirefighterConfig();
        public static NarcissistConfig Narcissist { get; private set; } = new NarcissistConfig();
        public static LoneWolfConfig LoneWolf { get; private set; } = new LoneWolfConfig();
        public static GunnerConfig Gunner { get; private set; } = new GunnerConfig();
        public static BandConfig Band { get; private set; } = new BandConfig();
        public static MilesSoulConfig MilesSoul { get; private set; } = new MilesSoulConfig();
        public static QuConfig Qu { get; private set; } = new QuConfig();
        public static AstronautConfig Astronaut { get; private set; } = new AstronautConfig();
        public static LangwangConfig Langwang { get; private set; } = new LangwangConfig();
        public static ProgrammerConfig Programmer { get; private set; } = new ProgrammerConfig();
        public static ATacvConfig ATacv { get; private set; } = new ATacvConfig();
        public static PerkConfig Perk { get; private set; } = new PerkConfig();

        /// <summary>
        /// 各配置节（[General]/[Explorer]/[Leader]/[Logistician]/…）按
        /// 首次绑定配置项的顺序登记到此处，供 <see cref="ConfigFileOrder"/> 写出。
        /// </summary>
        internal static List<string> SectionOrder { get; } = new List<string>();

        /// <summary>登记配置节并使用英文配置节名绑定到 cfg 文件。</summary>
        private static ConfigEntry<T> BindL<T>(
            ConfigFile config,
            string zhSection,
            string zhKey,
            T defaultValue,
            string zhDescription)
        {
            // SectionOrder stores the translated name, not the Chinese one, so the list matches
            // the section headers actually written to the cfg in the active language.
            string section = ConfigLocalization.Section(zhSection);
            // The duplicate check keeps one entry per section in first-bind order. The first "通用"
            // bind adds the General section, and the following General binds add nothing. The list
            // is never cleared, so a second Initialize call adds no duplicates.
            if (!SectionOrder.Contains(section))
            {
                SectionOrder.Add(section);
            }
            // Bind returns an entry whose Value comes from the cfg when the key already exists
            // there, and from defaultValue otherwise. T also fixes how the stored text is parsed,
            // so changing a field's type changes how existing files are read.
            return config.Bind(
                section,
                ConfigLocalization.Key(zhSection, zhKey),
                defaultValue,
                ConfigLocalization.Desc(zhSection, zhKey, zhDescription));
        }

        /// <summary>
        /// 绑定全部配置项。必须在游戏逻辑启动前调用一次（Plugin.Awake 中调用）。
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            // Stored before any binding, so File already refers to this config while the groups
            // bind their entries.
            File = config;
            // This must run before any BindL call, because the translated section, key and
            // description names depend on it. The language-dependent defaults of ClassListMode and
            // ReclassEmoteName also read ConfigLocalization.UseEnglish.
            ConfigLocalization.DetectLanguage();
            // Runs after language detection and before any group binds its entries.
            ConfigLocalization.RegisterPerkEntries();

            // The order of these calls decides the order in which sections reach SectionOrder, and
            // so the section order handed to ConfigFileOrder. General comes first, and moving a
            // call here moves its section in the file.
            General.Initialize(config);
            Explorer.Initialize(config);
            Leader.Initialize(config);
            Logistician.Initialize(config);
            Doctor.Initialize(config);
            Assassin.Initialize(config);
            Pandora.Initialize(config);
            Necromancer.Initialize(config);
            M.Initialize(config);
            Savage.Initialize(config);
            Scout.Initialize(config);
            StandardBearer.Initialize(config);
            Dancer.Initialize(config);
            Veltavan.Initialize(config);
            Saint.Initialize(config);
            Mage.Initialize(config);
            Challenger.Initialize(config);
            MasterChef.Initialize(config);
            Cook.Initialize(config);
            Pacifist.Initialize(config);
            Hamster.Initialize(config);
            Firefighter.Initialize(config);
            Narcissist.Initialize(config);
            LoneWolf.Initialize(config);
            Gunner.Initialize(config);
            Band.Initialize(config);
            MilesSoul.Initialize(config);
            Qu.Initialize(config);
            Astronaut.Initialize(config);
            Langwang.Initialize(config);
            Programmer.Initialize(config);
            ATacv.Initialize(config);
            // Perk binds last, so its sections come after every class section in SectionOrder.
            Perk.Initialize(config);

            // Writes all bound entries to disk, including defaults for keys the file did not have
            // yet, before the section reordering runs on the config.
            config.Save();

            // 按登记顺序重排 .cfg 中的配置节。
            ConfigFileOrder.Apply(config, SectionOrder);
        }

        // =================================================================
        // 通用
        // =================================================================

        public class GeneralConfig
        {
            /// <summary>总开关：false 时主机端不分配职业、不施加任何职业效果。</summary>
            public ConfigEntry<bool> Enabled { get; private set; }

            /// <summary>true=随机分配职业(无职业选择界面)；false=按顺序依次分配。</summary>
            public ConfigEntry<bool> RandomAssign { get; private set; }

            /// <summary>状态轮询间隔(秒)。主机轮询用于「不屈 / 高代谢 / 共情」的闭环检测。</summary>
            public ConfigEntry<float> PollInterval { get; private set; }

            /// <summary>主机在屏幕上显示职业分配面板的按键（KeyCode 名，如 Tab / F1 / LeftAlt）。</summary>
            public ConfigEntry<string> ClassListKey { get; private set; }

            /// <summary>职业分配面板的显示模式：按住显示 / 按下显示 / 按下切换。</summary>
            public ConfigEntry<string> ClassListMode { get; private set; }

            /// <summary>是否在屏幕左上角提示法师每次触发的效果（默认开启）。</summary>
            public ConfigEntry<bool> MageEffectNotify { get; private set; }

            /// <summary>
            /// 是否把「职业分配情况」与「职业效果提示」通过 Photon 自定义事件广播给
            /// 安装了附属模组 com.zenredor.RollOfTheScoutClient 的客机。
            /// （原理：主机把账本/提示文本以事件 197 周期/即时播报，附属模组侧接收并展示；
            /// 未安装附属模组的客机收到事件即忽略，零影响。）
            /// </summary>
            public ConfigEntry<bool> DisplaySync { get; private set; }

            /// <summary>
            /// 是否把「头顶玩家名称」改写为「【职业】昵称」。
            /// 「【职业】」按玩家进入游戏时的皮肤色着色，「昵称」保持原版颜色。
            /// 主机：用本局账本职业；安装了模组的客机：用主机广播的职业。
            /// </summary>
            public ConfigEntry<bool> NamePrefix { get; private set; }

            /// <summary>
            /// 转职机制总开关：true=玩家食用「转职-触发物品」后可更换职业。
            /// 从**当前未满员的其他职业**中按权重随机重抽；若没有其他职业名额则不触发、不消耗次数。
            /// </summary>
            public ConfigEntry<bool> ReclassEnabled { get; private set; }

            /// <summary>食用哪种物品可触发转职（填物品预制体名，默认 Mushroom Glow = 诡异菇）。</summary>
            public ConfigEntry<string> ReclassItem { get; private set; }

            /// <summary>每名玩家每局最多可成功转职的次数（默认 1000；0 等价于关闭）。</summary>
            public ConfigEntry<int> ReclassCount { get; private set; }

            /// <summary>是否允许通过做「转职-表情」来转职（默认开启），与物品转职共用「转职-次数」。</summary>
            public ConfigEntry<bool> ReclassEmoteEnabled { get; private set; }

            /// <summary>触发转职的表情名（显示名或动画名，默认「不行不行」）。</summary>
            public ConfigEntry<string> ReclassEmoteName { get; private set; }

            /// <summary>是否抵消「天阶 5 及以上」夜晚的寒冷（默认开启）。</summary>
            public ConfigEntry<bool> NightHeatEnabled { get; private set; }

            /// <summary>抵消间隔（秒），默认 5 = 与原版夜寒的积累节奏一致。</summary>
            public ConfigEntry<float> NightHeatIntervalSeconds { get; private set; }

            /// <summary>每次下发的炎热量（0.025 = 2.5 点），默认恰好抵消原版夜寒（每 5 秒 2.5）。</summary>
            public ConfigEntry<float> NightHeatAmount { get; private set; }

            /// <summary>
            /// Every General setting binds under the single section "通用". That section is therefore
            /// the first entry of SectionOrder, since General.Initialize is the first group call.
            /// </summary>
            public void Initialize(ConfigFile config)
            {
                // Default true.
                Enabled = BindL(config, "通用", "启用模组", true,
                    "总开关。关闭后主机不再分配职业、不再施加任何职业效果。");
                RandomAssign = BindL(config, "通用", "随机分配职业", true,
                    "是否由主机随机分配职业。true=按权重随机分配（无职业选择界面）；false=按职业顺序依次分配。");
                // No clamp is applied here, so values outside the suggested 0.25 to 1 second range
                // are stored exactly as written.
                PollInterval = BindL(config, "通用", "状态轮询间隔", 0.5f,
                    "主机轮询玩家同步状态的间隔（秒），用于「不屈 / 高代谢 / 共情」的闭环检测。建议 0.25~1。");
                // Stored as a plain string, so a misspelled key name is accepted at bind time
                // rather than rejected.
                ClassListKey = BindL(config, "通用", "职业显示-按键", "Tab",
                    "按哪个键在主机屏幕上显示「当前职业分配情况」。\n填写 Unity 的 KeyCode 名，例如 Tab、F1、LeftAlt、BackQuote、Mouse2。\n注意：客机没有安装本模组，该面板只能显示在主机（房主）自己的屏幕上。");
                // The default is "HoldToShow" in English and "按住显示" otherwise. A default only
                // fills a missing key, so changing the language later does not rewrite a value the
                // file already holds.
                ClassListMode = BindL(config, "通用", "职业显示-模式", ConfigLocalization.UseEnglish ? "HoldToShow" : "按住显示",
                    "职业分配面板的显示方式：\n按住显示 = 按住该键时显示，松开立即隐藏；\n按下显示 = 按一下显示 5 秒后自动隐藏；\n按下切换 = 每按一次在「显示 / 隐藏」之间切换。");
                MageEffectNotify = BindL(config, "通用", "法师效果提示", true,
                    "是否在主机屏幕左上角提示区，显示法师每次触发的是什么效果。\n默认 true。提示形如「法师：XXX 触发【强化】」，显示在左上角、约 8 秒后消失。\n提示只出现在主机（房主）自己的屏幕上；客机未安装本模组，看不到。\n若客机安装了附属模组 com.zenredor.RollOfTheScoutClient，见下方「职业显示-网络同步」。");
                // Defaults to true.
                DisplaySync = BindL(config, "通用", "职业显示-网络同步", true,
                    "是否把「职业分配情况」与「职业效果提示」广播给安装了附属模组\ncom.zenredor.RollOfTheScoutClient 的客机（供其在客机自己屏幕上显示）。\n原理：主机用 Photon 自定义事件（码 197）周期广播职业快照、并在每次提示时广播该提示文本。\n未安装附属模组的客机完全不受影响（收到即忽略），因此客机仍然零安装可用。\n默认 true。设为 false 可彻底关闭该广播（客机侧将看不到任何职业显示）。");
                NamePrefix = BindL(config, "通用", "头顶职业前缀", true,
                    "是否把「头顶玩家名称」改写成「【职业】昵称」，例如「Rhys」→「【先驱】Rhys」。\n「【职业】」用该玩家进入游戏时的皮肤色着色；「昵称」维持原版颜色不变。\n⚠ 头顶名称是**每个客户端本地**的 UI，因此本开关只影响**本机屏幕**上看到的名字：\n   · 主机：显示本局账本里的职业；\n   · 装了本模组或附属模组的客机：显示主机广播过来的职业（见「职业显示-网络同步」）；\n   · 未装任何模组的客机：看不到任何前缀（仍显示原版昵称）。\n默认 true。");

                // The four Reclass settings below work together. The item and the emote are two
                // triggers that both draw on the single per-round budget in ReclassCount.
                ReclassEnabled = BindL(config, "通用", "转职-启用", true,
                    "转职机制总开关。true=玩家食用下方「转职-触发物品」后可更换职业；false=完全关闭。\n转职会在「当前未占满名额的其他职业」中按权重随机重新分配；\n每名玩家每局最多成功转职的次数由下方「转职-次数」决定；\n若没有可转的职业（其余职业名额都已满）则本次不生效、不消耗次数。");
                // Matched against an item prefab name, with "Mushroom Glow" as the default.
                ReclassItem = BindL(config, "通用", "转职-触发物品", "Mushroom Glow",
                    "食用哪种物品可触发转职（填物品预制体名）。默认 Mushroom Glow = 诡异菇。\n填错或留空则转职机制不会触发。");
                // An int with no lower bound enforced here. The default of 1000 effectively means
                // unlimited, and the description treats 0 as switching reclassing off.
                ReclassCount = BindL(config, "通用", "转职-次数", 1000, "每名玩家每局最多可成功转职的次数（默认 1000，等同于不限制）。\n每次成功转职消耗 1 次；没有可转职业时不消耗次数。\n注意：真正的限制通常是「其他职业名额」—— 每次转职都会在**尚未占满**的其他职业里按权重重抽，\n所有职业都满了就会提示「附近没有可转的其他职业」且不消耗次数。\n设为 0 等价于关闭转职。每局开始时重置。");
                ReclassEmoteEnabled = BindL(config, "通用", "转职-表情启用", true,
                    "是否允许玩家通过做「转职-表情」来转职（默认**开启**）。\n开启后：玩家本人做出指定表情即可立即转职一次，效果与食用「转职-触发物品」完全一致，\n并与物品转职**共用**上面的「转职-次数」（每次成功都消耗 1 次）。\n只在玩家**存活、未昏迷、未死亡**时生效；主机为职业效果强制播放的表情不会触发转职。\n注意：「不行不行」是高频沟通表情，容易误触消耗掉本局唯一的转职机会 ——\n不想要时设为 false，或把「转职-次数」调大。");
                // Like ClassListMode, the default is "No No" in English and "不行不行" otherwise, and
                // an existing value in the file is kept when the language changes.
                ReclassEmoteName = BindL(config, "通用", "转职-表情", ConfigLocalization.UseEnglish ? "No No" : "不行不行",
                    "触发转职的表情。可填「不行不行」（默认）这类显示名，也可直接填原版动画名\n（如 A_Scout_Emote_Nono）。大小写不敏感；留空则表情转职不会触发。\n为避免与职业效果冲突，该值**不允许**是跳舞 / 后空翻 / 装死等会被主机强制播放的表情\n（A_Scout_Emote_Dance / Dance1 / Dance2 / BackFlip / PlayDead），命中时表情转职自动失效。");

                // Together with the two following entries, this controls the periodic heat that
                // offsets night cold.
                NightHeatEnabled = BindL(config, "通用", "夜晚抵消寒冷", true,
                    "是否抵消「天阶 5 及以上难度」夜晚的寒冷（夜晚每 5 秒 +2.5 寒冷）。\n原理：该夜寒由原版在**每个玩家自己的客户端上**结算，主机无法直接关闭，\n因此改为由主机周期性给所有存活玩家 +「炎热」——原版里炎热与寒冷互为抵消。\n仅在「夜晚 + 天阶>=5（或自定义局开启冷夜）+ 尚未走完 3 个检查点」时生效，条件与原版一致。\n默认 true（开启）。设为 false 恢复原版夜寒。");
                // Per its description, 0 or a negative value turns the effect off, and no clamp is
                // applied here.
                NightHeatIntervalSeconds = BindL(config, "通用", "夜晚抵消寒冷-间隔", 5f,
                    "每隔多少秒下发一次「炎热」（秒）。默认 5，与原版夜寒的积累节奏一致。\n设为 0 或负数关闭本效果。");
                // Worked numbers: vanilla night cold is 0.005 per second, and over the default 5
                // second interval that is 0.025, exactly this amount. With the interval raised to
                // 10 seconds, the amount would have to be 0.05 to keep cancelling it.
                NightHeatAmount = BindL(config, "通用", "夜晚抵消寒冷-量", 0.025f,
                    "每次下发的「炎热」量（0.025 = 2.5 点）。\n默认 0.025：满夜时原版正好每 5 秒 +2.5 寒冷（0.005/秒），因此该默认值可完全抵消。\n若同时受其它寒冷来源影响，可适当调大。");
            }
        }

        // =================================================================
        // 先驱（Ranger）
        // =================================================================

        public class ExplorerConfig
        {
            /// <summary>
            /// Enabled, MaxPlayers, MinPlayers and Weight form the same four-entry header that the
            /// other class groups here repeat. Per its description, a MaxPlayers of 0 means no
            /// limit.
            /// </summary>
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }

            /// <summary>
            /// The default of 4 equals the backpack capacity given in the description. Every item
            /// is drawn independently from the weight pool below, so repeats are allowed.
            /// </summary>
            public ConfigEntry<int> BackpackItemCount { get; private set; }
            /// <summary>
            /// Each weight is relative to the sum of the six item weights. With the defaults,
            /// 10+7+2+2+2+1 = 24, so each draw picks RopeSpool with chance 10/24 (about 42%) and
            /// AntiZooka with chance 1/24 (about 4%).
            /// </summary>
            public ConfigEntry<int> RopeSpoolWeight { get; private set; }
            public ConfigEntry<int> ClimbingSpikeWeight { get; private set; }
            public ConfigEntry<int> ScoutCookiesWeight { get; private set; }
            public ConfigEntry<int> ChainShooterWeight { get; private set; }
            public ConfigEntry<int> RescueHookWeight { get; private set; }
            public ConfigEntry<int> AntiZookaWeight { get; private set; }

            // 高代谢：定时注入饥饿、定时加速，以及加速结束后清除困倦
            public ConfigEntry<float> HungerIntervalSeconds { get; private set; }
            /// <summary>
            /// Uses the fractional status scale, where 0.025 is shown in game as 2.5 points.
            /// </summary>
            public ConfigEntry<float> HungerPerTick { get; private set; }
            public ConfigEntry<float> SprintIntervalSeconds { get; private set; }
            public ConfigEntry<float> DrowsyClearAmount { get; private set; }

            public void Initialize(ConfigFile config)
            {
                Enabled = BindL(config, "先驱", "启用职业", true, "是否启用先驱职业。");
                MaxPlayers = BindL(config, "先驱", "最大人数", 1, "先驱最多分配给几名玩家。设为 0 表示不限制。");
                MinPlayers = BindL(config, "先驱", "最小人数", 0, "先驱最少分配给几名玩家。人数不足时会优先补齐该职业。");
                Weight = BindL(config, "先驱", "抽取权重", 10, "随机分配时先驱被抽中的权重。");
                BackpackItemCount = BindL(config, "先驱", "背包物品数", 4, "开路：每次进入新关卡时直接装备到该玩家身上的背包内装入几件物品（背包容量 4）。\n物品在下方物品池中按权重「独立随机」抽取，允许重复。");
                RopeSpoolWeight = BindL(config, "先驱", "物品权重-绳索", 10, "物品池权重：绳索 RopeSpool。");
                ClimbingSpikeWeight = BindL(config, "先驱", "物品权重-岩钉", 7, "物品池权重：岩钉 ClimbingSpike。");
                ScoutCookiesWeight = BindL(config, "先驱", "物品权重-童军饼干", 2, "物品池权重：童军饼干 ScoutCookies。");
                ChainShooterWeight = BindL(config, "先驱", "物品权重-锁链发射器", 2, "物品池权重：锁链发射器 ChainShooter。");
                RescueHookWeight = BindL(config, "先驱", "物品权重-救援抓钩", 2, "物品池权重：救援抓钩 RescueHook。");
                AntiZookaWeight = BindL(config, "先驱", "物品权重-反重力炮", 1, "物品池权重：反重力炮 AntiZooka。");

                // With the defaults, 0.025 every 20 seconds adds 0.075 per minute, that is 7.5
                // displayed hunger points per minute. Per the description, this replaces natural
                // hunger growth.
                HungerIntervalSeconds = BindL(config, "先驱", "高代谢-饥饿间隔", 20f,
                    "高代谢：每隔多少秒给先驱注入一次饥饿（秒）。默认 20。\n该注入会直接生效并清空原版的饥饿累积器，因此会「覆盖替换」游戏默认的饥饿自然增长。");
                HungerPerTick = BindL(config, "先驱", "高代谢-每次饥饿", 0.025f,
                    "高代谢：每次注入的饥饿量。0.025 = 显示 2.5 点（引擎最小有效步长）。");
                // Per the description, the boost comes from an energy drink, so its length is set
                // by the drink and not by any entry here.
                SprintIntervalSeconds = BindL(config, "先驱", "高代谢-加速间隔", 40f,
                    "高代谢：每隔多少秒让先驱获得一次加速（秒）。默认 40。\n加速通过让先驱「饮用」一瓶能量饮料实现；时长由游戏内能量饮料自身决定（约 10 秒），\n仅房主安装时无法改写该时长，实际值会打印到日志。");
                // 0.25 clears 25 displayed points of drowsiness when the boost ends, and 0
                // disables it.
                DrowsyClearAmount = BindL(config, "先驱", "高代谢-加速后清除困倦", 0.25f,
                    "高代谢：加速效果结束时，为先驱清除的困倦值（0.25 = 25 点）。\n即抵消饮用能量饮料在加速结束时会附加的困倦效果。设为 0 关闭。");
            }
        }

        // =================================================================
        // 领袖（Climber）
        // =================================================================

        public class LeaderConfig
        {
            /// <summary>
            /// The class header entries for the Leader, bound under the "领袖" section.
            /// </summary>
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }

            // 号召
            public ConfigEntry<float> InspireIntervalSeconds { get; private set; }
            /// <summary>
            /// Measured in meters, and larger than the 20 meter drowsiness radius bound below.
            /// </summary>
            public ConfigEntry<float> InspireRadius { get; private set; }
            public ConfigEntry<float> InspireExtraStamina { get; private set; }
            public ConfigEntry<float> InspireHungerAmount { get; private set; }
            /// <summary>
            /// A value of 0 disables the heal, while the stamina and hunger parts of the inspire
            /// pulse still use their own entries.
            /// </summary>
            public ConfigEntry<float> InspireHealAmount { get; private set; }
            // 清醒（独立困倦清除）
            public ConfigEntry<float> InspireDrowsyIntervalSeconds { get; private set; }
            /// <summary>
            /// The drowsiness pulse runs on its own timer. With the defaults of 60 seconds here and
            /// 180 seconds for the main pulse, drowsiness is cleared three times for every stamina,
            /// hunger and heal pulse.
            /// </summary>
            public ConfigEntry<float> InspireDrowsyRadius { get; private set; }
            public ConfigEntry<float> InspireDrowsyClearAmount { get; private set; }

            // 宿命（一次性开局设置）
            public ConfigEntry<float> InitCurseAmount { get; private set; }
            /// <summary>
            /// A one-time amount at round start on the fractional scale, so 0.2 means 20 points.
            /// </summary>
            public ConfigEntry<float> InitPetrifyAmount { get; private set; }
            public ConfigEntry<float> InitExtraStamina { get; private set; }

            // 圣洁（雕像）
            public ConfigEntry<float> CursePerDeath { get; private set; }
            /// <summary>
            /// Worked example for the statue with 5 players, the Leader alive, one other player
            /// dead and CurseReduceIncludeLeader false: the deaths add 0.05 curse and 0.1 petrify,
            /// and 3 counted survivors give 3 × 0.025 = 0.075 of curse reduction.
            /// </summary>
            public ConfigEntry<float> PetrifyPerDeath { get; private set; }
            public ConfigEntry<float> CurseReducePerAlive { get; private set; }
            /// <summary>
            /// Setting this to true adds the Leader to the survivor count, so the example above
            /// would count 4 survivors and give 0.1 of reduction.
            /// </summary>
            public ConfigEntry<bool> CurseReduceIncludeLeader { get; private set; }

            // 士气（领袖死亡连锁）
            public ConfigEntry<float> MoraleCurseAmount { get; private set; }
            /// <summary>
            /// These morale amounts apply to each surviving player when the Leader dies. Per the
            /// descriptions, the curse and petrify amounts are removed again when the Leader
            /// revives.
            /// </summary>
            public ConfigEntry<float> MoraleExtraStamina { get; private set; }
            public ConfigEntry<float> MoralePetrifyAmount { get; private set; }

            // 神启（雕像：全员存活）
            public ConfigEntry<int> DivineExtraMystical { get; private set; }
            /// <summary>
            /// A comma-separated list of prefab names, drawn with equal chance.
            /// </summary>
            public ConfigEntry<string> DivineItemPool { get; private set; }

            // 复活继承
            public ConfigEntry<int> RevivePetrifyCap { get; private set; }

            /// <summary>
            /// Every Leader setting binds under "领袖", right after the Explorer section in
            /// SectionOrder.
            /// </summary>
            public void Initialize(ConfigFile config)
            {
                Enabled = BindL(config, "领袖", "启用职业", true, "是否启用领袖职业。");
                MaxPlayers = BindL(config, "领袖", "最大人数", 1, "领袖最多分配给几名玩家。设为 0 表示不限制。");
                MinPlayers = BindL(config, "领袖", "最小人数", 0, "领袖最少分配给几名玩家。人数不足时会优先补齐该职业。默认 0（不强制）。");
                Weight = BindL(config, "领袖", "抽取权重", 10, "随机分配时领袖被抽中的权重。");

                // 180 seconds is 3 minutes.
                InspireIntervalSeconds = BindL(config, "领袖", "号召-触发间隔", 180f, "领袖号召：自动触发的间隔（秒），默认 180 = 3 分钟。每次触发对半径内所有人（含领袖自己）加额外体力、恢复饥饿与损伤。");
                InspireRadius = BindL(config, "领袖", "号召-作用半径", 30f, "领袖号召：作用半径（米）。");
                InspireExtraStamina = BindL(config, "领袖", "号召-额外体力", 0.25f, "领袖号召：额外体力（0.25 = 25）。");
                InspireHungerAmount = BindL(config, "领袖", "号召-恢复饥饿", 0.1f, "领袖号召：恢复的饥饿值（0.1 = 10 点）。");
                InspireHealAmount = BindL(config, "领袖", "号召-恢复损伤", 0.05f, "领袖号召：每次触发为半径内所有人（含领袖自己）恢复的损伤（0.05 = 5 点）。设为 0 关闭。");
                InspireDrowsyIntervalSeconds = BindL(config, "领袖", "号召-困倦间隔", 60f, "领袖号召·清醒：单独计时的困倦清除间隔（秒），默认 60 = 1 分钟。\n与上方「号召-触发间隔」相互独立（体力/饥饿/损伤按 3 分钟一次，困倦按 1 分钟一次）。");
                InspireDrowsyRadius = BindL(config, "领袖", "号召-困倦半径", 20f, "领袖号召·清醒：作用半径（米），默认 20。");
                InspireDrowsyClearAmount = BindL(config, "领袖", "号召-清除困倦", 0.3f, "领袖号召·清醒：每次为半径内所有人（含领袖自己）清除的困倦（0.30 = 30 点）。");

                InitCurseAmount = BindL(config, "领袖", "宿命-初始诅咒", 0.2f, "宿命：开局初始诅咒（0.20 = 20 点）。");
                InitPetrifyAmount = BindL(config, "领袖", "宿命-初始石化", 0.2f, "宿命：开局初始石化（0.20 = 20 点）。");
                InitExtraStamina = BindL(config, "领袖", "宿命-初始额外体力", 0.3f, "宿命：开局初始额外体力（0.30 = 30 点）。");

                CursePerDeath = BindL(config, "领袖", "圣洁-每死亡者诅咒", 0.05f, "圣洁：使用古老雕像时，每有 1 人死亡则领袖增加的诅咒（0.05 = 5 点）。");
                PetrifyPerDeath = BindL(config, "领袖", "圣洁-每死亡者石化", 0.1f, "圣洁：使用古老雕像时，每有 1 人死亡则领袖增加的石化（0.10 = 10 点）。");
                CurseReducePerAlive = BindL(config, "领袖", "圣洁-每存活者消除诅咒", 0.025f, "圣洁：使用古老雕像时，每有 1 人存活则领袖消除的诅咒（0.025 = 2.5 点）。\n存活人数是否含领袖本人，由下方「圣洁-存活计数含领袖」决定。\n注意：游戏状态的「最小步长」为 0.025（STATUS_INCREMENT），低于该值不会生效，\n0.025（= 显示 2.5 点）即引擎允许的最小有效变动量。");
                CurseReduceIncludeLeader = BindL(config, "领袖", "圣洁-存活计数含领袖", false, "圣洁：计算「每有 1 人存活则领袖消除诅咒」时，存活人数是否把领袖本人也计入。\nfalse（默认）= 不含领袖本人；true = 含领袖本人（即领袖活着时自己多消一份）。");

                MoraleCurseAmount = BindL(config, "领袖", "士气-诅咒", 0.1f, "士气：领袖死亡时，对每名存活玩家施加的诅咒（0.10 = 10 点）；领袖复活时等量消除。");
                MoraleExtraStamina = BindL(config, "领袖", "士气-额外体力", 0.3f, "士气：领袖死亡时，对每名存活玩家施加的额外体力（0.30 = 30 点）。");
                MoralePetrifyAmount = BindL(config, "领袖", "士气-石化", 0.1f, "士气：领袖死亡时，对每名存活玩家施加的石化（0.10 = 10 点）；领袖复活时等量消除。\n另外领袖死亡时，存活玩家还会获得一次持续约 10 秒的加速（能量饮料效果）。");

                // Per the description, the items go into free item slots first and are spawned
                // near the campfire when all three slots are full. A value of 0 disables this.
                DivineExtraMystical = BindL(config, "领袖", "神启-额外神秘物品", 1, "神启：全员存活时使用古老雕像，为领袖额外发放的神秘物品数量。\n优先直接塞进领袖的 3 个物品栏空位；三个物品栏都满时改为在篝火附近生成并固定（不会滚落）。设为 0 关闭。");
                DivineItemPool = BindL(config, "领袖", "神启-物品池", "BookOfBones,PandorasBox,ScoutEffigy,Lantern_Faerie,Bugle_Magic,Cure-All,RitualDagger,AntiZooka,Anti-Rope Spool,RopeShooterAnti,AncientIdol,Cursed Skull",
                    "神启：额外神秘物品的「白名单」物品池（英文逗号分隔的预制体名，从名单中等概率随机抽取）。\n默认只包含真正的神秘物品；留空则会退化为「按原版 Mystical 标签筛选」，\n该筛选会把未实装物品（例如 ClimbingChalk）也算进来，不建议留空。");

                // Unlike the fractional amounts above, this int uses the 0 to 100 petrify scale.
                // As the description works out, a death at 100 revives at 90 and a death at 20
                // revives at 20, i.e. the smaller of the value at death and this cap.
                RevivePetrifyCap = BindL(config, "领袖", "复活继承-石化上限", 90, "领袖复活后继承死亡瞬间的石化值，但最高只继承到该值（0~100）。\n例：死亡时石化 100 → 复活后石化 = 90；死亡时石化 20 → 复活后石化 = 20。\n该上限用于防止「满石化死亡 → 复活即满石化 → 无限死亡循环」。");
            }
        }

        // =================================================================
        // 后勤（Camper）
        // =================================================================

        public partial class LogisticianConfig
        {
            /// <summary>
            /// The class header entries for the Logistician, bound under "后勤".
            /// </summary>
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }

            /// <summary>
            /// Per the description, the minimum is 1 second and no drop happens while all three
            /// slots are full. This bind itself does not clamp the value.
            /// </summary>
            public ConfigEntry<float> AirdropIntervalSeconds { get; private set; }
            public ConfigEntry<int> AirdropCount { get; private set; }
            /// <summary>
            /// A comma-separated list of prefab names picked with equal chance. AirdropBlacklist
            /// below names prefabs that are never given.
            /// </summary>
            public ConfigEntry<string> AirdropPool { get; private set; }
            public ConfigEntry<string> AirdropBlacklist { get; private set; }

            /// <summary>
            /// The backpack count drawn at round start, with 0 turning it off.
            /// </summary>
            public ConfigEntry<int> InitialBackpacks { get; private set; }
            /// <summary>
            /// With both weights at the default of 10, each backpack draw is 10/20, so a plain
            /// Backpack and a Jetpack are equally likely.
            /// </summary>
            public ConfigEntry<int> BackpackWeight { get; private set; }
            public ConfigEntry<int> JetpackWeight { get; private set; }

            public ConfigEntry<float> InitCurseAmount { get; private set; }
            public ConfigEntry<float> InitPetrifyAmount { get; private set; }
            /// <summary>
            /// An int on the 0 to 100 petrify scale, not the fractional scale used by the Init
            /// amounts.
            /// </summary>
            public ConfigEntry<int> RevivePetrifyFixed { get; private set; }

            public void Initialize(ConfigFile config)
            {
                Enabled = BindL(config, "后勤", "启用职业", true, "是否启用后勤职业。");
                MaxPlayers = BindL(config, "后勤", "最大人数", 1, "后勤最多分配给几名玩家。设为 0 表示不限制。");
                MinPlayers = BindL(config, "后勤", "最小人数", 0, "后勤最少分配给几名玩家。人数不足时会优先补齐该职业。");
                Weight = BindL(config, "后勤", "抽取权重", 10, "随机分配时后勤被抽中的权重。");

                AirdropIntervalSeconds = BindL(config, "后勤", "紧急空投-间隔", 90f, "紧急空投：每隔多少秒向后勤的物品栏发放随机物资（秒，最低 1）。3 个物品栏全满时不发放。");
                AirdropCount = BindL(config, "后勤", "紧急空投-数量", 1, "紧急空投：每次发放的物资件数（至少 1）。");
                AirdropPool = BindL(config, "后勤", "紧急空投-物品池", "Bandages,FirstAidKit,Energy Drink,FortifiedMilk,RopeSpool,ClimbingSpike,Lantern,Torch,TrailMix,Marshmallow",
                    "紧急空投：候选物资（英文逗号分隔的预制体名，等概率抽取）。留空则从全部物品中抽取。");
                AirdropBlacklist = BindL(config, "后勤", "紧急空投-黑名单", "", "紧急空投：永不发放的预制体名（英文逗号分隔）。");

                InitialBackpacks = BindL(config, "后勤", "备战充分-初始背包", 1, "备战充分：开局按下方权重发放的背包件数。设为 0 关闭。");
                BackpackWeight = BindL(config, "后勤", "备战充分-背包权重", 10, "备战充分：抽中背包 Backpack 的权重。");
                JetpackWeight = BindL(config, "后勤", "备战充分-喷气背包权重", 10, "备战充分：抽中喷气背包 Jetpack 的权重。");

                InitCurseAmount = BindL(config, "后勤", "积损-初始诅咒", 0.2f, "积损：开局初始诅咒（0.20 = 20 点）。");
                // 0.7 equals 70 points, the same level as the default of RevivePetrifyFixed. A
                // Logistician reviving at the default therefore returns to the starting petrify
                // level, while the curse is carried over from the moment of death.
                InitPetrifyAmount = BindL(config, "后勤", "积损-初始石化", 0.7f, "积损：开局初始石化（0.70 = 70 点）。");
                // Unlike the fractional amounts above, this is on the 0 to 100 petrify scale.
                RevivePetrifyFixed = BindL(config, "后勤", "复活继承-固定石化", 70, "复活后石化设为该值（0~100），诅咒继承死亡时的值。");
            }
        }
    }
}
