/*
 * Declares the Programmer role's config entries: assignment limits, a weighted pick among three
 * bug items with poison amounts, an overflow limit, a night-owl interval, and cheat settings for
 * solo cleansing and timed copying. The setters are private, so only code inside ProgrammerConfig
 * can assign these entries, and every property is null until that assignment has run. Each feature
 * has its own bool switch next to its numbers.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {

    public partial class ProgrammerConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        /// <summary>
        /// The three item and weight pairs feed one weighted pick; poison amounts are declared for
        /// the tick and scorpion items only, with none for the worm.
        /// </summary>
        public ConfigEntry<float> BugIntervalSeconds { get; private set; }   // 间隔
        public ConfigEntry<string> BugTickItem { get; private set; }         // 「滴答虫群」物品预制体名
        public ConfigEntry<int> BugTickWeight { get; private set; }          // 「滴答虫群」权重
        public ConfigEntry<string> BugScorpionItem { get; private set; }     // 「娆舞蝎族」物品预制体名
        public ConfigEntry<int> BugScorpionWeight { get; private set; }      // 「娆舞蝎族」权重
        public ConfigEntry<string> BugWormItem { get; private set; }         // 「爆浆虫」物品预制体名
        public ConfigEntry<int> BugWormWeight { get; private set; }          // 「爆浆虫」权重
        public ConfigEntry<float> BugTickPoison { get; private set; }        // 滴答虫群每次加的中毒
        public ConfigEntry<float> BugScorpionPoison { get; private set; }    // 娆舞蝎族每次加的中毒

        public ConfigEntry<bool> OverflowEnabled { get; private set; }       // 是否启用
        public ConfigEntry<float> OverflowLimit { get; private set; }        // 阈值

        public ConfigEntry<bool> NightOwlEnabled { get; private set; }           // 是否启用
        public ConfigEntry<float> NightOwlIntervalSeconds { get; private set; }  // 间隔（秒）

        public ConfigEntry<bool> CheatEnabled { get; private set; }              // 是否启用
        /// <summary>
        /// The cleansing interval, radius, amount and types all belong to the one CheatEnabled
        /// switch.
        /// </summary>
        public ConfigEntry<float> CheatCleanIntervalSeconds { get; private set; } // 清除结算间隔（秒）
        public ConfigEntry<float> CheatSoloRadius { get; private set; }          // 判定半径（米）
        public ConfigEntry<float> CheatCleanAmount { get; private set; }         // 每次清除量
        public ConfigEntry<string> CheatCleanTypes { get; private set; }         // 清除类型

        /// <summary>
        /// The copy effect has its own switch, separate from CheatEnabled, so copying and cleansing
        /// can be turned on or off independently.
        /// </summary>
        public ConfigEntry<bool> CheatCopyEnabled { get; private set; }          // 是否启用
        public ConfigEntry<float> CheatCopyIntervalSeconds { get; private set; } // 间隔（秒）
        public ConfigEntry<float> CheatCopyDurationSeconds { get; private set; } // 持续时间（秒）
        public ConfigEntry<bool> CheatCopyNotify { get; private set; }           // 是否通知
    }
}
