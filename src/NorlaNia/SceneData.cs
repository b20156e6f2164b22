using UnityEngine;

namespace NorlaNia
{
    [CreateAssetMenu(menuName="Scene Data", order=1+400)]
    public class SceneData : ScriptableObject
    {
        public string zoneName;
        public CollectibleCharacter[] associatedCharacters;
        public SceneType sceneType;

        /// <summary>
        /// A user-readable name for this scene.
        /// </summary>
        public string humanName;
        public Sprite familyMedal;
        public Sprite postcardSpriteFront;
        public Sprite[] postcardSpriteTutorial;
	    public bool maskSfxInitially;
		public bool trollyDestination;
		public bool hasTrollyApproach;



        /// <summary>
        /// The scene name is the asset name, so renaming the asset breaks lookups.
        /// </summary>
        public string sceneName => name;

        /// <summary>
        /// An unset human name (Unity serializes it as an empty string) falls back to the scene
        /// name.
        /// </summary>
        public string HumanName => string.IsNullOrEmpty(humanName) ? sceneName : humanName;
    }
}
