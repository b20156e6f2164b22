using UnityEngine;

namespace NorlaNia {
    /// <summary>
    /// Sends each animator parameter to every animator in the list; null entries are skipped, but
    /// the list itself must be assigned.
    /// </summary>
    public class AnimatorMultiSignaler : MonoBehaviour {

        #region Inspector Tasks

        [SerializeField] Animator[] animators;
        #endregion

        #region Sender Source

        #region Trigger

        /// <summary>
        /// Sends a trigger to the animator.
        /// </summary>
        public void SetTrigger(string name) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetTrigger(name);
            }
        }

        /// <summary>
        /// Sends a trigger to the animator (Faster).
        /// </summary>
        public void SetTrigger(int id) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetTrigger(id);
            }
        }
        #endregion
        #region Int

        /// <summary>
        /// Sends an int to the animator.
        /// </summary>
        public void SetInteger(string name, int value) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetInteger(name, value);
            }
        }

        /// <summary>
        /// Sends an int to the animator (Faster).
        /// </summary>
        public void SetInteger(int id, int value) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetInteger(id, value);
            }
        }
        #endregion

        #region Bool
        /// <summary>
        /// Sends a bool to the animator.
        /// </summary>
        public void SetBool(string name, bool value) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetBool(name, value);
            }
        }

        /// <summary>
        /// Sends a bool to the animator (Faster).
        /// </summary>
        public void SetBool(int id, bool value) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetBool(id, value);
            }
        }
        #endregion
        #region Float

        /// <summary>
        /// Sends a float to the animator.
        /// </summary>
        public void SetFloat(string name, float value) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetFloat(name, value);
            }
        }

        /// <summary>
        /// Sends a float to the animator with dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetFloat(name, value, dampTime, deltaTime);
            }
        }

        /// <summary>
        /// Sends a float to the animator (Faster).
        /// </summary>
        public void SetFloat(int id, float value) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetFloat(id, value);
            }
        }

        /// <summary>
        /// Sends a float to the animator with dampTime (Faster).
        /// </summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime) {
            for(int i = 0; i < animators.Length; i++) {
                if(animators[i]) animators[i].SetFloat(id, value, dampTime, deltaTime);
            }
        }
        #endregion /* Float Params */
        #endregion /* Sender Source */
    } // End AnimatorMultiSignaler class
} // End NorlaNia namespace
