/// <summary>
/// A DNA pickup: each one adds to the player's DNA stash.
/// </summary>
public class DNABehaviour : CollectableBehaviour {
}
