/*
 * Supplies the player-facing introduction text for each numbered class code, in Chinese or English
 * depending on ConfigLocalization.UseEnglish. Each public member checks the language flag when it
 * is called and forwards to one of four private switch tables. There are two tables per language:
 * one holds short keyword lists and the other holds longer descriptions. KeywordsLine and
 * IntroLine wrap those lookups so that a code with no entry produces string.Empty, which lets a
 * caller drop the line instead of printing a bare label. Nothing is cached, so a change to the
 * language flag takes effect on the next call.
 */
namespace RollOfTheScout;

/// <summary>
/// Holds no state of its own. The only outside value any member reads is the language flag, so no
/// setup or call order is required before use.
/// </summary>
internal static class ClassIntroText
{
    /// <summary>
    /// The trailing space in both prefixes lets a caller append a title directly; for example,
    /// TitlePrefix + name gives "[Class Intro] name". Because this is an expression-bodied
    /// property, the flag is read on every access rather than once.
    /// </summary>
    public static string TitlePrefix => ConfigLocalization.UseEnglish ? "[Class Intro] " : "[职业介绍] ";

    /// <summary>
    /// Both lookups pick the table by language first and only then switch on the code. A code
    /// missing from one language's table therefore yields an empty string in that language, even
    /// when the other language has text for it.
    /// </summary>
    public static string Keywords(int code) => ConfigLocalization.UseEnglish ? KeywordsEn(code) : KeywordsZh(code);
    /// <summary>
    /// Every table covers codes 1 to 31. Zero, negative values and anything above 31 fall through
    /// to the discard arm and return string.Empty instead of throwing.
    /// </summary>
    public static string Intro(int code) => ConfigLocalization.UseEnglish ? IntroEn(code) : IntroZh(code);

    /// <summary>
    /// Builds the labelled keyword line, or returns string.Empty when the code has no keywords so
    /// the caller can leave the line out entirely.
    /// </summary>
    public static string KeywordsLine(int code)
    {
        // Keywords has already resolved the language for the list itself, so only the label still
        // depends on the flag below.
        var keywords = Keywords(code);
        // The conditional operators nest to the right, so the emptiness test is decided first and
        // the language test runs only for a non-empty list. For example, code 23 in English gives
        // "Keywords: Solo reward · Company penalty · Radius check", while code 0 gives
        // string.Empty. The Chinese label ends in a full-width colon with no space after it.
        return string.IsNullOrEmpty(keywords)
            ? string.Empty
            : ConfigLocalization.UseEnglish ? "Keywords: " + keywords : "关键词：" + keywords;
    }

    /// <summary>
    /// The property pattern matches only a non-null string with at least one character, so both
    /// null and empty map to string.Empty. Every arm of the description tables is a literal or
    /// string.Empty, so for these tables the result equals Intro(code) for every code.
    /// </summary>
    public static string IntroLine(int code) => Intro(code) is { Length: > 0 } intro ? intro : string.Empty;

    /// <summary>
    /// Chinese keyword table, with entries separated by the ideographic comma. Every code here
    /// needs a matching arm in the other three tables, because the English and Chinese outputs are
    /// chosen independently. A code added to only one table leaves the other language blank, and
    /// KeywordsLine then drops the line for that language alone.
    /// </summary>
    private static string KeywordsZh(int code) => code switch
    {
        1 => "每关随机道具、一次性昏迷复活、高饥饿消耗、无限周期加速",
        2 => "范围增益、开局负债、绑定全员生死、亡语激励、额外神秘物品",
        3 => "周期随机补给、开局背包、初始高石化",
        4 => "每关医疗物资、范围减伤解毒、队友死亡自伤惩罚",
        5 => "初始武器、匕首吹箭、拾取转化",
        6 => "范围潘多拉、拾取转化、概率消失、持续自增诅咒",
        7 => "骸骨之书、死亡增益、骷髅强化、初始高诅咒、诅咒与增益运营",
        8 => "负面状态转化、无负面周期惩罚、周期负面耐受",
        9 => "毒孢抗性、自然食物、周期粉蕉、禁用工具",
        10 => "开局随机物资腰包、独行流血、集体行动、同伴增益",
        11 => "检查点旗标、插旗范围清负、自身插旗石化、全员随机增益、团队爆发",
        12 => "跳舞回体、强制共舞、周期后空翻、摔倒风险",
        13 => "周期产蛋、传染转职、同类大范围回血、周期后空翻",
        14 => "禁用物品、拾取消失、周期重置、受伤放大、职业免疫",
        15 => "周期卷轴、双形态、随机效果、负面代价",
        16 => "初始高负面、自带黄金抓钩、抓人高惩罚、潘多拉免疫",
        17 => "便携烤炉、烤物解饿、烤多中毒、非食物奖励、持炉炎热",
        18 => "便携烤炉、生食烹饪、群体增益、熟食增益、生食惩罚、饥饿昏迷",
        19 => "踢击替代拉人、踢中回体、踢空困倦、初始诅咒",
        20 => "开局背包、物品囤积、负重奖励、周期加速、额外体力",
        21 => "昏迷救援、传送无敌、救起加速、背人治疗、死亡惩罚",
        22 => "防晒喷雾、每关刷新、强制覆盖、防晒回体、用完额外效果",
        23 => "独行奖励、结伴惩罚、半径检测",
        24 => "童子军大炮、每关与周期获得、受伤炸药、主手风险",
        25 => "喇叭乐器、演奏范围增益、拾取转化、库存奖励、初始诅咒、特殊转职",
        26 => "童军宝石、诅咒锁定、拾取消失、特殊增益、零号守则、天底解放",
        27 => "早起虫儿、攀爬高频脱手、分解垃圾奖励、感染转职、同类增益、免疫孢子、食虫惩罚",
        28 => "周期绑气球、拾取转化、只吃包装熟食、冷热抵抗、额外负面",
        29 => "周期荔莓、食用奖励、非莓惩罚、进食损伤、特殊转职",
        30 => "周期获得昆虫、额外体力溢出取模、夜间加速、独行清负、职业效果复制",
        31 => "自带绳索、丢绳损伤、拾绳治疗、沉默奖励、挂绳超时损伤",
        _ => string.Empty
    };

    /// <summary>
    /// Chinese descriptions. Each one opens with a title in 【】 brackets, and its clauses are
    /// separated by full-width semicolons. Some entries, such as code 1 and code 31, also give
    /// individual clauses their own bracketed titles, so a caller cannot assume there is only one
    /// bracketed segment per entry.
    /// </summary>
    private static string IntroZh(int code) => code switch
    {
        1 => "【开路先锋】每关获得随机道具背包；首次昏迷将完全清除负面复活；【高代谢】迫使你不断管理饥饿与冲刺。",
        2 => "【团队核心】持续强力范围增益；自身诅咒石化随全员生死波动；自身死亡触发全员激励；全员存活时，自己开启雕像可获额外物品。",
        3 => "【移动补给】开局自带随机背包；定时获得随机物资；初始诅咒与较高石化需谨慎管理；与【炊事员】有特殊羁绊。",
        4 => "【随队医护】每关获得随机医疗物资背包；近身小范围持续减伤解毒；队友阵亡会触发自伤惩罚。",
        5 => "【生死问题】开局自带仪式匕首与吹箭筒；拾取物品概率变为武器；杀人还是救人，这是一个问题。",
        6 => "【混沌之子】持续向周围散播潘多拉效果；拾取物品半变魔盒半消失；自身诅咒持续叠加。",
        7 => "【骷髅之王】致敬本模组最不小团体的职业；通过玩家死亡、与骷髅配合降低自身诅咒；持续为周围的人类玩家施加中毒、骷髅玩家获得额外体力与无敌。",
        8 => "【负面转化】受到绝大部分负面状态时，等量转化额外体力；身上无负面状态则周期损失额外体力；对特定负面状态有耐受。",
        9 => "【自然力量】自身对中毒与孢子有较强抗性；只能食用生的自然食物，否则获得损伤；定时获得粉莓蕉；自身无法主动使用攀爬道具，拾取会直接变为木棍。",
        10 => "【结伴而行】开局自带随机物资腰包；落单独行持续流血与饥饿；需和玩家结伴同行缓解，与同职业【童军】与【领袖】有加强羁绊。",
        11 => "【团队旗手】每关获得检查点旗标；自身插旗立即范围清除负面，三秒后全员获得随机增益效果；自身每次插旗增加石化。",
        12 => "【一起跳舞】自身范围内玩家跳舞获得额外体力；自身跳舞强制周围玩家共舞；定时强制后空翻且必定摔倒。",
        13 => "【模因传播】语音与产蛋周期获得额外体力；传染式转职，可主动通过喂食煎蛋强制同化他人；较大范围内，同类周期回血减伤，但定时强制后空翻且必定摔倒。",
        14 => "【请输入文本】禁用食物及绝大部分道具，拾取物品直接消失；每关饥饿值清零重置；周期回满额外体力；受伤放大即倒；免疫【潘多拉之子】【死灵法师】【舞王】【区】职业效果。",
        15 => "【随机施法】定时获得卷轴，打开随机触发效果并增加自身石化/诅咒；人类形态效果偏辅助，骷髅形态效果高收益高代价。",
        16 => "【立体机动】初始高诅咒高石化需谨慎管理；开局自带黄金抓钩与滑翔翼；使用抓钩勾中玩家会立即触发高损伤惩罚；免疫【潘多拉之子】且拾取的潘多拉餐盒直接消失。",
        17 => "【烤炉大师】定时获得便携烤炉；烤任意物品都能解饿；烤多会中毒；周期烤非食物（道具）可获额外体力；手持便携烤炉时有高频炎热。",
        18 => "【饮食保障】定时获得便携烤炉；烤熟生食可为周围回饥饿与体力；食用熟食有额外收益，食用生食有较大惩罚；附近有人饥饿会致困昏迷；与【后勤】有特殊羁绊。",
        19 => "【并非和平】右键拉人变为踢人；踢中玩家获得额外体力，踢空加困倦；开局自带诅咒。",
        20 => "【负重前行】开局自带背包；负重过半达标后，周期获得加速与额外体力。",
        21 => "【火线救援】队友昏迷将自动传送并获得一次无敌，背起再获得一次加速与大量额外体力；背起玩家时治疗双方；有玩家死亡会获得石化惩罚。",
        22 => "【精致防晒】每关获得三瓶防晒喷雾，强制覆盖物品栏；获得防晒奖励额外体力，每次用完防晒喷雾会额外奖励额外体力并积累石化。",
        23 => "【单人模式】离人够远时周期奖励额外体力；靠近他人持续困倦。",
        24 => "【重火力者】每关获得童子军大炮；定时获得童子军大炮；受伤就会获得炸药，且物品栏满时会直接塞入主手。",
        25 => "【演奏乐队】拾取物品概率变乐器，库存与演奏可范围奖励额外体力；库存集齐三种乐器有额外加速奖励，且给予他人有低概率将其转职。",
        26 => "【领队残魂】初始诅咒锁定，仅能通过获取童军宝石道具降低；使用童军宝石道具有专属特殊增益；禁用童军宝石道具以外物品，拾取物品直接消失；即时传送救援，不可放弃他人；集齐所有童军宝石道具有额外奖励；抵达天底解放灵魂全员奖励。",
        27 => "【蠕动之区】攀爬时高频强制脱手；靠拾取分解垃圾物品、获取积攒早起虫儿积累收益；感染式转职，周期对附近施加孢子，过半会使他人强制同化，并获得早起虫儿；同类聚集有加速与无限体力效果奖励；自身免疫孢子；食用早期虫儿有诅咒惩罚。",
        28 => "【太空漂流】身上定时绑上气球；无法拾取气球/一束气球；拾取物品概率变为火箭背包/喷气背包；只吃包装食品或熟食，否则中毒；对冷热有一定抗性，但部分负面状态会额外加重。",
        29 => "【大果成瘾】定时获得青/紫荔莓；食用青荔莓获得冲刺效果、紫荔莓则给无限体力；食用其他食物加困倦；每次进食固定损伤；他人多次连吃荔莓会被强制同化。",
        30 => "【代码之力】定时获得随机虫类，获得时大概率中毒；额外体力溢出会取模重置；夜晚周期获得加速；独行会周期清负面；无负面且无虫时会复制在场他人职业效果，并持续生效一段时间。",
        31 => "【带妻出行】每关自带一条绳索；【心痛】失去绳索（丢弃 / 展开使用）时增加损伤；【收编后宫】拾取绳索时减少损伤；【沉默者】每隔十五秒检测一次，没在讲话则增加额外体力；【自挂东南枝】连续挂在绳索上超过三秒会一次性承受大量损伤。",
        _ => string.Empty
    };

    /// <summary>
    /// English keyword table. Items are separated by a spaced middle dot rather than commas, so
    /// keywords such as "Heat/cold resistance" or "Injury/poison relief" keep their own slash. The
    /// codes and their order match the Chinese keyword table one for one, and the counts per code
    /// follow the Chinese lists closely.
    /// </summary>
    private static string KeywordsEn(int code) => code switch
    {
        1 => "Random items each level · One-time faint revive · High hunger drain · Periodic infinite sprint",
        2 => "Area buffs · Opening debt · Bound to everyone's life · Death-triggered rally · Extra mystery item",
        3 => "Periodic random supply · Starting backpack · High starting petrify",
        4 => "Medical supplies each level · Area injury/poison relief · Self-injury on teammate death",
        5 => "Starting weapons · Dagger and blowgun · Pickup conversion",
        6 => "Area Pandora · Pickup conversion · Chance to vanish · Steadily rising curse",
        7 => "Book of Bones · Death buffs · Skeleton empowerment · High starting curse · Curse/gain management",
        8 => "Debuff conversion · Penalty without debuffs · Periodic debuff tolerance",
        9 => "Poison/spore resistance · Natural food only · Periodic pink banana · Tools disabled",
        10 => "Starting random fanny pack · Solo bleeding · Group action · Companion buffs",
        11 => "Checkpoint flag · Area debuff purge on plant · Self petrify on plant · Random team buffs · Team burst",
        12 => "Dance for stamina · Forced group dance · Periodic backflip · Fall risk",
        13 => "Periodic eggs · Contagious reclass · Same-class area healing · Periodic backflip",
        14 => "Items disabled · Pickups vanish · Periodic reset · Amplified injury · Class immunity",
        15 => "Periodic scrolls · Two forms · Random effects · Negative cost",
        16 => "High starting debuffs · Golden grapnel · Heavy grab penalty · Pandora immunity",
        17 => "Portable stove · Cooking sates hunger · Cooking builds poison · Non-food rewards · Heat while holding",
        18 => "Portable stove · Cooking raw food · Group buffs · Cooked-food bonus · Raw-food penalty · Hunger-induced drowsiness",
        19 => "Kick replaces grab · Hits restore stamina · Misses cause drowsiness · Starting curse",
        20 => "Starting backpack · Item hoarding · Load reward · Periodic sprint · Extra stamina",
        21 => "Faint rescue · Teleport invincibility · Post-rescue sprint · Carrying heals both · Death penalty",
        22 => "Sunscreen · Refreshed each level · Forced overwrite · Sunscreen stamina · Per-bottle bonus",
        23 => "Solo reward · Company penalty · Radius check",
        24 => "Scout cannon · Each level and periodic · Injury dynamite · Main-hand risk",
        25 => "Horns and instruments · Performance area buff · Pickup conversion · Inventory bonus · Starting curse · Special reclass",
        26 => "Scout gems · Locked curse · Pickups vanish · Special bonuses · Rule Zero · Nadir liberation",
        27 => "Early bug · Frequent climbing slips · Decomposing junk rewards · Contagious reclass · Same-class buffs · Spore immunity · Bug-eating penalty",
        28 => "Periodic balloons · Pickup conversion · Packaged/cooked food only · Heat/cold resistance · Extra debuffs",
        29 => "Periodic kingberries · Eating rewards · Non-berry penalty · Injury per meal · Special reclass",
        30 => "Periodic insects · Extra stamina overflow modulo · Night sprint · Solo debuff cleanse · Class-effect copy",
        31 => "Starts with a rope · Losing a rope costs injury · Picking one up relieves injury · Silence reward · Long rope hangs hurt",
        _ => string.Empty
    };

    /// <summary>
    /// English descriptions, mirroring the Chinese ones code for code. They reuse the 【】 title
    /// brackets, so any caller that styles or splits on those brackets works the same in both
    /// languages. Figures in the prose, such as 3 s for code 11 or 15 s for code 31, are fixed text
    /// and are not read from any setting here. Editing gameplay values elsewhere therefore does not
    /// update these strings, and they must be changed by hand in both languages.
    /// </summary>
    private static string IntroEn(int code) => code switch
    {
        1 => "【Pioneer】 a random-item backpack every level; your first faint fully clears debuffs as you revive; 【Hyper-metabolism】 forces you to keep managing hunger and sprints.",
        2 => "【Team core】 strong sustained area buffs; your curse and petrify swing with everyone's life and death; your death rallies everyone; while all are alive, opening an Ancient Idol yourself yields an extra item.",
        3 => "【Mobile supply】 starts with a random backpack; receives random supplies on a timer; your starting curse and high petrify need careful management; special bond with the Cook.",
        4 => "【Field medic】 a random medical backpack every level; sustained close-range injury and poison relief; a teammate's death triggers a self-injury penalty.",
        5 => "【A matter of life and death】 starts with a ritual dagger and a blowgun; picked-up items may become weapons; to kill or to save, that is the question.",
        6 => "【Child of chaos】 keeps spreading the Pandora effect around you; half of the items you pick up become boxes and half vanish; your curse keeps stacking.",
        7 => "【King of skeletons】 a tribute to the mod's least small group; lower your curse through player deaths and skeleton allies; keep poisoning nearby humans while skeletons gain extra stamina and invincibility.",
        8 => "【Negative conversion】 most debuffs you take convert into an equal amount of extra stamina; with no debuffs you periodically lose extra stamina; tolerant against specific debuffs.",
        9 => "【Power of nature】 strong resistance to poison and spores; you can only eat raw natural food or take injury; gains a pink banana on a timer; climbing tools are unusable — picked-up ones turn into wooden sticks.",
        10 => "【Better together】 starts with a random-item fanny pack; alone you bleed and starve; you need company to ease it; strengthened bond with fellow Scouts and Leaders.",
        11 => "【Team standard-bearer】 a checkpoint flag every level; planting it immediately clears debuffs in range and 3 s later grants everyone random buffs; each plant adds petrify to yourself.",
        12 => "【Dance together】 players dancing in your range grant extra stamina; your own dance forces nearby players to dance; periodic forced backflips that always end in a fall.",
        13 => "【Meme spread】 voice and egg cycles grant extra stamina; contagious reclassing — you can force-merge others by feeding fried eggs; same-class players heal and take less injury over a larger range, but periodic backflips always end in a fall.",
        14 => "【Input text here】 food and most items are disabled and picked-up items vanish; hunger resets to zero every level; extra stamina refills periodically; any injury is amplified into a knockdown; immune to the Pandora, Necromancer, Dancer and Qu class effects.",
        15 => "【Random casting】 scrolls on a timer; opening one triggers a random effect and adds petrify/curse; the human form leans support, the skeleton form trades a high cost for high gain.",
        16 => "【Aerial mobility】 high starting curse and petrify need careful management; starts with a golden grapnel and a glider; hooking a player with the grapnel immediately triggers a heavy injury penalty; immune to Pandora effects and picked-up Pandora lunchboxes vanish.",
        17 => "【Grill master】 portable stoves on a timer; cooking anything sates hunger; cooking too much poisons you; periodically cooking non-food (tools) grants extra stamina; holding a portable stove causes frequent heat.",
        18 => "【Food security】 portable stoves on a timer; cooking raw food restores hunger and stamina around you; cooked food pays extra, raw food punishes hard; nearby hungry players make you drowsy; special bond with the Logistician.",
        19 => "【Not so peaceful】 the right-click grab becomes a kick; kicking a player grants extra stamina, missing adds drowsiness; starts with curse.",
        20 => "【Carrying the weight】 starts with a backpack; once your load passes the threshold you periodically gain a sprint and extra stamina.",
        21 => "【Fireline rescue】 a teammate's faint auto-teleports you with invincibility; picking them up grants a sprint and a large amount of extra stamina; carrying a player heals both; a player's death gives you petrify.",
        22 => "【Exquisite sunscreen】 three sunscreens every level, force-overwriting your inventory; gaining sunscreen grants extra stamina, and finishing each bottle grants more extra stamina plus petrify.",
        23 => "【Single-player mode】 periodically rewarded with extra stamina when far from others; constant drowsiness when someone is close.",
        24 => "【Heavy gunner】 a scout cannon every level; scout cannons on a timer; taking damage grants dynamite, which is forced into your main hand when the inventory is full.",
        25 => "【The playing band】 picked-up items may become instruments; inventory and performance grant area extra stamina; holding all three instruments grants an extra sprint, and giving them to others has a low chance to reclass them.",
        26 => "【Scoutmaster's soul】 starting curse is locked and only Scout gem items can lower it; Scout gems grant exclusive bonuses; all non-gem items are disabled and picked-up items vanish; instant teleport rescue, never abandon others; collecting every Scout gem grants an extra reward; freeing the soul at the Nadir rewards everyone.",
        27 => "【Wriggling Qu】 frequent forced let-go while climbing; profit from decomposing junk items and accumulating early bugs; contagious reclassing — periodically applies spores nearby, and past the threshold forces others to merge and grants early bugs; same-class clusters get sprint and infinite stamina rewards; immune to spores; eating early bugs costs curse.",
        28 => "【Space drift】 balloons are tied on periodically; balloons and bunches of balloons cannot be picked up; picked-up items may become rocket packs or jetpacks; only packaged or cooked food, otherwise poison; some heat/cold resistance but certain debuffs hit harder.",
        29 => "【Big-berry addiction】 green/purple kingberries on a timer; green grants a sprint, purple grants infinite stamina; other food adds drowsiness; every meal costs injury; others who chain-eat kingberries are forced to merge.",
        30 => "【Power of code】 random insects on a timer, usually with poison; extra stamina overflow wraps around; periodic sprint at night; solo play periodically cleanses debuffs; with no debuffs and no insects you copy another present class's effect for a while.",
        31 => "【Bringing the wife along】 one rope every level; 【Heartache】 losing a rope (dropping or deploying it) adds injury; 【Taking in concubines】 picking a rope up relieves injury; 【The silent one】 every 15 s, if you are not speaking you gain extra stamina; 【Hanging from the southeast branch】 staying on a rope for more than 3 s costs a heavy one-time injury.",
        _ => string.Empty
    };
}
