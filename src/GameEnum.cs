/// <summary>
/// Holds the enums shared across the game: particle effects, gingerman animation modes, wheel and
/// booster effect states, and the notice kinds Panels passes to NoticePanelScript. None sets
/// explicit values, so each member's value is its position counted from 0.
/// </summary>
public enum enumParticleEffectType
{
	EnumPSEffectType_5ELEMBREATH,
	EnumPSEffectType_BEAR12,
	EnumPSEffectType_BEAR24,
	EnumPSEffectType_BEAR36,
	EnumPSEffectType_BOMBT1,
	EnumPSEffectType_BOMBT2,
	EnumPSEffectType_BUBBLEBREATH,
	EnumPSEffectType_COLLECTBALLOON,
	EnumPSEffectType_COLLECTBLACKCOC,
	EnumPSEffectType_COLLECTBUBBLE,
	EnumPSEffectType_COLLECTCOC,
	EnumPSEffectType_COLLECTCOOKIE,
	EnumPSEffectType_COLLECTICE,
	EnumPSEffectType_COLLECTJAM,
	EnumPSEffectType_COLLECTNETTERRAIN,
	EnumPSEffectType_COLLECTNUT1,
	EnumPSEffectType_COLLECTNUT2,
	EnumPSEffectType_COOKIEBLAST,
	EnumPSEffectType_CreateProp,
	EnumPSEffectType_DelElem,
	EnumPSEffectType_EFFECT4H,
	EnumPSEffectType_EFFECT4HV,
	EnumPSEffectType_EFFECT4HV_T,
	EnumPSEffectType_EFFECT4V,
	EnumPSEffectType_EFFECT5,
	EnumPSEffectType_EFFECTSWAPTWO5,
	EnumPSEffectType_ELEMBEARBREATH,
	EnumPSEffectType_ELEMENTBIRDBLUE,
	EnumPSEffectType_ELEMENTBIRDGREEN,
	EnumPSEffectType_ELEMENTBIRDORANGE,
	EnumPSEffectType_ELEMENTBIRDPURPLE,
	EnumPSEffectType_ELEMENTBIRDRED,
	EnumPSEffectType_ELEMENTBIRDYELLOW,
	EnumPSEffectType_FISHFLY,
	EnumPSEffectType_FISHFLY_HV,
	EnumPSEffectType_FISHFLY_T,
	EnumPSEffectType_FISH_PRECRUSH,
	EnumPSEffectType_FLASHBG,
	EnumPSEffectType_FLYTARGETELEMBEAR,
	EnumPSEffectType_FishSel,
	EnumPSEffectType_GREAT,
	EnumPSEffectType_GROWBLACKCOC,
	EnumPSEffectType_GROWNETTERRAIN_B,
	EnumPSEffectType_GROWNETTERRAIN_L,
	EnumPSEffectType_GROWNETTERRAIN_R,
	EnumPSEffectType_GROWNETTERRAIN_T,
	EnumPSEffectType_GROWWHITECOC1,
	EnumPSEffectType_GROWWHITECOC2,
	EnumPSEffectType_JAMGROW,
	EnumPSEffectType_MOVESTOPROP,
	EnumPSEffectType_NOMATCHES,
	EnumPSEffectType_NUTOUT,
	EnumPSEffectType_PERFECT,
	EnumPSEffectType_PROP5_ENERGY,
	EnumPSEffectType_RAINBOWCAKE,
	EnumPSEffectType_SAVEELEMBEAR,
	EnumPSEffectType_SUPER,
	EnumPSEffectType_TARGETHITUI,
	EnumPSEffectType_USEHONEYCOMB,
}

// values are the Animator's "nPlayMode"
public enum enumGingermanEffectType
{
	/// <summary>
	/// Breath is 0, Blink 1, Jump 2 and Blink_1 3; because these are Animator values, inserting or
	/// reordering members changes which animation plays.
	/// </summary>
	EnumGingermanEffectType_Breath,
	EnumGingermanEffectType_Blink,
	EnumGingermanEffectType_Jump,
	EnumGingermanEffectType_Blink_1,
}

/// <summary>
/// Default is 0 and Rotate is 1.
/// </summary>
public enum enumWheelEffectType
{
	enumWheelEffectType_Default,
	enumWheelEffectType_Rotate,
}

/// <summary>
/// SEL is 0 and USE is 1.
/// </summary>
public enum enumBoosterEffectType
{
	enumBoosterEffectType_SEL,
	enumBoosterEffectType_USE,
}

/// <summary>
/// The Player's open Notice command parses its second word with Enum.Parse, so it must match one of
/// these names exactly, case included, or the parse throws.
/// </summary>
public enum NoticeType
{
	FbNeedLogin,
	HeartFull,
	MaxLevel,
	QuitGame,
}
