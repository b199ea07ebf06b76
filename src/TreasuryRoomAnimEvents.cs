/*
 * ChestLandStart swaps the coin stacks for coin particles and frees the goblet to physics, then
 * blasts it with a random impulse between the two force limits.
 */
using UnityEngine;

public class TreasuryRoomAnimEvents : MonoBehaviour
{
    public GameObject CoinParticles;
    public Rigidbody Goblet;
    public GameObject CoinStacks;

    public float MinExplosionForce = 10.0f;
    public float MaxExplosionForce = 12.0f;
    public float ExplosionUpForce = 7.0f;

    public void ChestLandStart()
    {
        CoinStacks.SetActive(false);
        CoinParticles.SetActive(true);

        Goblet.isKinematic = false;
        float force = Random.Range(MinExplosionForce, MaxExplosionForce);
        // The blast is centred on the world origin with radius 6.
        Goblet.AddExplosionForce(force, Vector3.zero, 6.0f, ExplosionUpForce, ForceMode.Impulse);
    }
}
