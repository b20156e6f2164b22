/*
 * A gallery screen that shows one non-deleted GallerySprite at a time, with wrap-around previous
 * and next, a ghost mode toggle and deletion. Apply is the one path that changes the shown photo:
 * it swaps the sprite, toggles ghost roots and can run the photo's Fungus block. Deleting a photo
 * with a ghost version runs DeleteCorrect and backs out. Deleting one without runs DeleteMistake
 * and moves to the next photo, or backs out if none remain. The screen reports itself disabled
 * once every photo is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class FolderGameGallery : FolderGameScreen
    {
        [Serializable]
        protected class GallerySprite
        {
            public Sprite sprite;
            public string associatedBlock;
            public Sprite ghostSprite;
            public bool hasGhostVersion;
            public string ghostBlock;
            public GameObject ghostRoot;
            /// <summary>
            /// An auto-property, so Unity does not serialize it and it resets on each load.
            /// </summary>
            public bool Deleted { get; set; }
        }

        [SerializeField]
        GameObject ghostRoot;

        [SerializeField]
        FolderGameRoot root;

        [SerializeField]
        Image galleryImage;

        [SerializeField]
        List<GallerySprite> sprites;

        [SerializeField]
        Material uiInvertMaterial;

        [SerializeField]
        Button ghostModeButton;

        /// <summary>
        /// Null until the first Apply. AssociatedBlock and the ghost toggle read it, so a photo
        /// must have been applied first.
        /// </summary>
        protected GallerySprite currentSprite;
        Animator ghostModeButtonAnimator;

        Animator GhostModeButtonAnimator
            => ghostModeButtonAnimator
                ? ghostModeButtonAnimator
                : ghostModeButtonAnimator = ghostModeButton.GetComponent<Animator>();

        /// <summary>
        /// The mode lives in the animator's GhostMode bool, so the button's look and the logic
        /// share one value.
        /// </summary>
        bool GhostModeActive
        {
            get => GhostModeButtonAnimator.GetBool("GhostMode");
            set => GhostModeButtonAnimator.SetBool("GhostMode", value);
        }

        protected FolderGameRoot Root => root;

        protected GallerySprite FirstSprite
            => sprites.FirstOrDefault(sprite => !sprite.Deleted);

        /// <summary>
        /// Walks forward with wrap-around and returns the first non-deleted photo, or null if the
        /// current one isn't listed or all others are deleted. Example: four photos, current at 3,
        /// index 0 free, so it returns index 0.
        /// </summary>
        protected GallerySprite NextSprite
        {
            get
            {
                var curIdx = GetSpriteIdx(currentSprite);
                if (curIdx == -1)
                    return null;
                var pos = (curIdx + 1) % sprites.Count;
                while (pos != curIdx)
                {
                    if (!sprites[pos].Deleted)
                        return sprites[pos];
                    pos = (pos + 1) % sprites.Count;
                }

                return null;
            }
        }

        protected GallerySprite PrevSprite
        {
            get
            {
                var curIdx = GetSpriteIdx(currentSprite);
                if (curIdx == -1)
                    return null;
                // Adding Count before subtracting keeps the index non-negative: current 0 of 4
                // gives (0 + 4 - 1) % 4 = 3.
                var pos = (curIdx + sprites.Count - 1) % sprites.Count;
                while (pos != curIdx)
                {
                    if (!sprites[pos].Deleted)
                        return sprites[pos];
                    pos = (pos + sprites.Count - 1) % sprites.Count;
                }

                return null;
            }
        }

        public override bool ScreenEnabled
        {
            get
            {
                if (!base.ScreenEnabled)
                    return false;
                // All is true on an empty list, so an empty gallery is disabled too.
                if (sprites.All(s => s.Deleted))
                    return false;
                return true;
            }
            set => base.ScreenEnabled = value;
        }

        public override string AssociatedBlock
            => currentSprite.associatedBlock;

        public void OnGhostModeButtonPressed()
        {
            if (!root.GhostModeAvailable)
                return;
            // The flag flips even for a photo with no ghost version. Apply then takes the normal
            // branch, where the flag selects the inverted material.
            GhostModeActive = !GhostModeActive;
            Apply(currentSprite, currentSprite.hasGhostVersion && GhostModeActive);
        }

        public override void PresentScreen(bool animate = true)
        {
            ghostModeButton.gameObject.SetActive(root.GhostModeAvailable);
            // Starts at the first non-deleted photo without running its block.
            Apply(FirstSprite, false);
            base.PresentScreen(animate);
        }

        public void ShowPrev()
        {
            // Turning ghost mode off first makes the new photo show its normal version and run its
            // associated block.
            GhostModeActive = false;
            var sprite = PrevSprite;
            if (sprite != null)
                Apply(sprite);
        }

        public void ShowNext()
        {
            GhostModeActive = false;
            var sprite = NextSprite;
            if (sprite != null)
                Apply(sprite);
        }

        public void Delete()
        {
            var sprite = currentSprite;
            // Marked before NextSprite is read, so the deleted photo is skipped. Next is null when
            // it was the last one left.
            sprite.Deleted = true;
            var next = NextSprite;
            if (next == null || sprite.hasGhostVersion)
            {
                root.HintDontExecute = true;
                root.Back(false);
            }
            else
                Apply(next, false);

            if (sprite.hasGhostVersion)
            {
                if (sprite.ghostRoot)
                    sprite.ghostRoot.SetActive(false);
                Flowchart.ExecuteBlock("DeleteCorrect");
            }
            else
            {
                Flowchart.ExecuteBlock("DeleteMistake");
            }
        }

        protected int GetSpriteIdx(GallerySprite sprite)
        {
            return sprites.IndexOf(sprite);
        }

        protected void Apply(GallerySprite sprite, bool execute = true)
        {
            galleryImage.sprite = sprite.sprite;
            // The photo shown until now takes its own ghost with it.
            if (currentSprite != null && currentSprite.ghostRoot)
                currentSprite.ghostRoot.SetActive(false);
            currentSprite = sprite;
            // The ghost branch shows the photo's own ghost root, swaps in ghostSprite if set and
            // runs ghostBlock.
            if (sprite.hasGhostVersion && GhostModeActive)
            {
                if (sprite.ghostRoot)
                    sprite.ghostRoot.SetActive(true);
                if (sprite.ghostSprite)
                    galleryImage.sprite = sprite.ghostSprite;
                if (execute && !string.IsNullOrEmpty(sprite.ghostBlock))
                    Flowchart.ExecuteBlock(sprite.ghostBlock);
            }
            else
            {
                // The gallery-wide ghost root goes off as well.
                if (ghostRoot)
                    ghostRoot.SetActive(false);
                // Inverted only when ghost mode is on for a photo that has no ghost version.
                galleryImage.material = GhostModeActive ? uiInvertMaterial : null;
                if (execute && !string.IsNullOrEmpty(sprite.associatedBlock))
                    Flowchart.ExecuteBlock(sprite.associatedBlock);
            }
        }
    }
}
