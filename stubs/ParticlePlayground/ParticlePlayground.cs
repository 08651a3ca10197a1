// Stand-in for Particle Playground: a particle component with nothing to draw.
namespace ParticlePlayground {
	public class PlaygroundParticlesC : UnityEngine.MonoBehaviour { }
}
