/*
 * Links a Fungus flowchart and a PlayMaker FSM for a soda-mixing round. Static tables map recipe
 * display names to enum values and then to ingredient lists. Properties read the current lives,
 * flavors and recipe choices from flowchart variables. Boolean checks compare the FSM's
 * "temp_recipe" array against those choices. Control moves to PlayMaker through
 * HandOffToPlaymaker, which copies the flowchart's ReturnBlock into the FSM and sends ACTIVATE,
 * and moves back through HandOffToFungus, which runs that block. Each frame, LateUpdate copies the
 * animator's showHand flag onto the hand object.
 */
using Fungus;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace NorlaNia
{
    public class SodaKidHelper : MonoBehaviour
    {
        [SerializeField]
        private Flowchart flowchart;

        [SerializeField]
        private PlayMakerFSM gameFSM;

        [SerializeField]
        private Animator sodaKidAnimator;

        [SerializeField]
        private GameObject handRoot;

        [System.Serializable]
        public enum RecipeName
        {
            NONE,
            CoolGuyJuice,
            DrGiggler,
            FaceMelter,
        }

        /// <summary>
        /// These static arrays are returned directly by IngredientsForRecipe, not copied. Their
        /// order does not matter, because every recipe check compares them as sets.
        /// </summary>
        public static SodaKidIngredient.IngredientName[] coolGuyIngredients = new SodaKidIngredient.IngredientName[] {
            SodaKidIngredient.IngredientName.ColdCola,
            SodaKidIngredient.IngredientName.FruitOne
        };

        public static SodaKidIngredient.IngredientName[] drGigglerIngredients = new SodaKidIngredient.IngredientName[] {
            SodaKidIngredient.IngredientName.DrSoda,
            SodaKidIngredient.IngredientName.BugCreme
        };

        public static SodaKidIngredient.IngredientName[] facemelterIngredients = new SodaKidIngredient.IngredientName[] {
            SodaKidIngredient.IngredientName.DentistsIRA,
            SodaKidIngredient.IngredientName.SickLemon
        };

        /// <summary>
        /// These display names must match the strings in RecipeForHumanName exactly for a round
        /// trip to work. NONE falls through to ToString and gives "NONE".
        /// </summary>
        public static string RecipeHumanName(RecipeName recipe)
        {
            switch (recipe)
            {
                case RecipeName.CoolGuyJuice:
                    return "Cool Guy Juice";
                case RecipeName.DrGiggler:
                    return "Dr. Giggler";
                case RecipeName.FaceMelter:
                    return "FaceMelter";
                default:
                    return recipe.ToString();
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null, returns NONE.
        /// </summary>
        public static RecipeName RecipeForHumanName(string recipeHumanName)
        {
            switch (recipeHumanName)
            {
                case "Cool Guy Juice":
                    return RecipeName.CoolGuyJuice;
                case "Dr. Giggler":
                    return RecipeName.DrGiggler;
                case "FaceMelter":
                    return RecipeName.FaceMelter;
                default:
                    return RecipeName.NONE;
            }
        }

        /// <summary>
        /// Returns null for NONE. A Choice variable that matches no recipe display name therefore
        /// produces null here.
        /// </summary>
        public static SodaKidIngredient.IngredientName[] IngredientsForRecipe(RecipeName recipe)
        {
            switch (recipe)
            {
                case RecipeName.CoolGuyJuice:
                    return coolGuyIngredients;
                case RecipeName.DrGiggler:
                    return drGigglerIngredients;
                case RecipeName.FaceMelter:
                    return facemelterIngredients;
                default:
                    return null;
            }
        }

        // MARK: FUNGUS COMMUNICATIONS

        // ASK QUESTIONS OF FUNGUS

        // game state

        public int Lives { get { return flowchart.GetIntegerVariable("Lives"); } }

        // flavors

        public string BadFlavor { get { return flowchart.GetStringVariable("BadFlavor"); } }

        /// <summary>
        /// Example: a BadFlavor of "Sick Lemon" resolves to SickLemon, and any unrecognized text
        /// resolves to NONE.
        /// </summary>
        public SodaKidIngredient.IngredientName BadFlavorIngredient { get { return SodaKidIngredient.IngredientForHumanName(BadFlavor); } }

        public string FaveFlavor { get { return flowchart.GetStringVariable("FaveFlavor"); } }

        public SodaKidIngredient.IngredientName FaveFlavorIngredient { get { return SodaKidIngredient.IngredientForHumanName(FaveFlavor); } }

        // recipes

        public string Choice1 { get { return flowchart.GetStringVariable("Choice1"); } }

        /// <summary>
        /// Each access walks the chain again: flowchart string, then RecipeName, then ingredient
        /// array. Changes to the flowchart variable show up on the next read.
        /// </summary>
        public RecipeName Choice1RecipeName { get { return RecipeForHumanName(Choice1); } }

        public SodaKidIngredient.IngredientName[] Choice1Ingredients { get { return IngredientsForRecipe(Choice1RecipeName); } }

        public string Choice2 { get { return flowchart.GetStringVariable("Choice2"); } }

        public RecipeName Choice2RecipeName { get { return RecipeForHumanName(Choice2); } }

        public SodaKidIngredient.IngredientName[] Choice2Ingredients { get { return IngredientsForRecipe(Choice2RecipeName); } }

        // play back to fungus next stage

        public string ReturnBlock { get { return flowchart.GetStringVariable("ReturnBlock"); } }

        // MARK: HELPERS TO BE CALLED BY PLAYMAKER

        // make sure the soda kid face changes animation is finished before leaving

        public IEnumerator WaitForReaction()
        {
            // gross, gets gross
            while (
                    !sodaKidAnimator.GetCurrentAnimatorStateInfo(0).IsName("ToMeh")
                    &&
                    !sodaKidAnimator.GetCurrentAnimatorStateInfo(0).IsName("ToYuck")
                    &&
                    !sodaKidAnimator.GetCurrentAnimatorStateInfo(0).IsName("ToHappy")
            )
            {
                // The first loop yields one frame at a time until layer 0 enters one of the three
                // reaction states. It keeps waiting as long as none of them is entered.
                yield return null;
            }
            // then wait for that reaction to play out
            while (
                    sodaKidAnimator.GetCurrentAnimatorStateInfo(0).IsName("ToMeh")
                    ||
                    sodaKidAnimator.GetCurrentAnimatorStateInfo(0).IsName("ToYuck")
                    ||
                    sodaKidAnimator.GetCurrentAnimatorStateInfo(0).IsName("ToHappy")
            )
            {
                // The second loop waits until that reaction state is left, so the coroutine ends
                // only after the whole reaction has played.
                yield return null;
            }
        }

        // manage hand visibility

        private void LateUpdate()
        {
            // Animations are evaluated before LateUpdate, so this reads the showHand value the
            // animator set for the current frame.
            var visible = sodaKidAnimator.GetBool("showHand");

            handRoot.SetActive(visible);
        }

        // hooks for the state machine transitions

        public bool CupEmpty()
        {
            // True when the FSM's temp_recipe array has no entries.
            return gameFSM.FsmVariables.FindFsmArray("temp_recipe").Length == 0;
        }

        public bool BadFlavorCorrect()
        {
            var tempRecipe = gameFSM.FsmVariables.FindFsmArray("temp_recipe");

            // This guard is needed because All on an empty sequence returns true, which would
            // count an empty cup as correct.
            if (tempRecipe.Length > 0)
            {
                // Every cup entry must be the bad flavor, compared by display name. Example:
                // [SickLemon, SickLemon] with BadFlavor "Sick Lemon" gives true, while [SickLemon,
                // DrSoda] gives false.
                return tempRecipe.Values.Select(v => (SodaKidIngredient.IngredientName)v).All(i => SodaKidIngredient.IngredientHumanName(i) == BadFlavor);
            }

            return false;
        }

        public bool FaveFlavorCorrect()
        {
            var tempRecipe = gameFSM.FsmVariables.FindFsmArray("temp_recipe");

            if (tempRecipe.Length > 0)
            {
                // This is the same all-match rule as BadFlavorCorrect, but checked against the
                // FaveFlavor string.
                return tempRecipe.Values.Select(v => (SodaKidIngredient.IngredientName)v).All(i => SodaKidIngredient.IngredientHumanName(i) == FaveFlavor);
            }

            return false;
        }

        public bool Choice1Correct()
        {
            var tempRecipe = gameFSM.FsmVariables.FindFsmArray("temp_recipe");
            var choice1 = Choice1Ingredients;

            // The length check comes first, then set equality. Example: for Cool Guy Juice,
            // [FruitOne, ColdCola] matches in either order. [ColdCola, ColdCola] has the right
            // length, but its set {ColdCola} is not equal, so the result is false.
            if (tempRecipe.Length == choice1.Length)
            {
                return new System.Collections.Generic.HashSet<SodaKidIngredient.IngredientName>(
                    tempRecipe.Values.Select(v => (SodaKidIngredient.IngredientName)v)
                ).SetEquals(choice1);
            }

            return false;
        }

        public bool Choice2Correct()
        {
            var tempRecipe = gameFSM.FsmVariables.FindFsmArray("temp_recipe");
            var choice1 = Choice1Ingredients;
            var choice2 = Choice2Ingredients;

            // Takes the union of both recipes. Example: Cool Guy Juice plus Dr. Giggler gives
            // {ColdCola, FruitOne, DrSoda, BugCreme}.
            var choices = new System.Collections.Generic.HashSet<SodaKidIngredient.IngredientName>(choice1);
            choices.UnionWith(choice2);

            // The cup must hold exactly as many items as both recipes combined, which is 4 in the
            // example above.
            if (tempRecipe.Length == choice1.Length + choice2.Length)
            {
                return choices.SetEquals(tempRecipe.Values.Select(v => (SodaKidIngredient.IngredientName)v));
            }

            return false;
        }

        public bool LastCorrect()
        {
            var tempRecipe = gameFSM.FsmVariables.FindFsmArray("temp_recipe");
            var choice1 = Choice1Ingredients;
            var choice2 = Choice2Ingredients;

            var choices = new System.Collections.Generic.HashSet<SodaKidIngredient.IngredientName>(choice1);
            choices.UnionWith(choice2);

            // The cup must hold one item fewer than both recipes combined. Example: Cool Guy Juice
            // plus FaceMelter with bad flavor Sick Lemon leaves {ColdCola, FruitOne, DentistsIRA},
            // so the cup of 3 must match that set.
            if (tempRecipe.Length == choice1.Length + choice2.Length - 1)
            {
                // If the bad flavor is not in the union, nothing is removed.
                choices.Remove(BadFlavorIngredient);

                return choices.SetEquals(tempRecipe.Values.Select(v => (SodaKidIngredient.IngredientName)v));
            }

            return false;
        }

        // CALL OUT TO PLAYMAKER

        public void HandOffToPlaymaker()
        {
            // Copies the flowchart's ReturnBlock into the FSM string "returnBlock" before sending
            // ACTIVATE, so the value is already in place when the event is handled.
            gameFSM.FsmVariables.FindFsmString("returnBlock").Value = ReturnBlock;

            gameFSM.SendEvent("ACTIVATE");
        }

        public void HandOffToFungus()
        {
            // Runs the flowchart block whose name is read from ReturnBlock at the moment of the
            // call.
            flowchart.ExecuteBlock(ReturnBlock);
        }
    }
}
