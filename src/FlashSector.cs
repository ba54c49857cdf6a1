/*
 * Names the two flash targets; TransmitSRecFile uses it to pick progress fields.
 */
namespace MelveRen {
	enum FlashSector {
		Monitor = 0,
		Application = 1
	}
}
