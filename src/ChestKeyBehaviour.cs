/// <summary>
/// The gold key that opens the chest at the end of the level.
/// </summary>
public class ChestKeyBehaviour : CollectableBehaviour {
}
