/*
 * Shows a floating text-only message at a bone's world position when the state is entered, unless
 * the message is empty. The bone is found by name, falling back to the animator's own transform.
 * Its position is read once and sent to the fly-off system with the text, colour, size and travel
 * distance, under the top battle overlay dialog.
 */
using UnityEngine;

public class ELSANIA_Flyoff : StateMachineBehaviour{
   public string message;
   public Color textColor;
   public float textSize;
   public float distanceY;
   [Tooltip("Bone or null in hierarchy of character/building prefab (if bone doesn't exist it defaults to 'Origin')")]
   public Bone attachBone;
   public Type type;
   public FlyOff.FontType font = FlyOff.FontType.header;

    private Transform thisBone;

   public enum Type {character, building}
   public enum Bone{ origin,  chest, launch, weapon_trail, Health_Offset, left_weapon, right_weapon, squad}

   public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex){

        if (message.ToString()!= "") {
            switch (attachBone) {
                case Bone.origin: {
                        thisBone = animator.transform;
                        break;
                    }
                case Bone.Health_Offset: {
                        Transform find;
                        // Characters look up Health_Offset from the animator's parent, buildings
                        // from the animator itself.
                        if (type == Type.character) {
                            find = ELSANIA_Prefab.FindDeepChild(animator.transform.parent, attachBone.ToString());
                        }
                        else {
                            find = ELSANIA_Prefab.FindDeepChild(animator.transform, attachBone.ToString());
                        }
                        if (find != null) {
                            thisBone = find;
                        }
                        else {
                            thisBone = animator.transform;
                        }

                        break;
                    }
                // Every other choice, squad included, is searched for by its enum name under the
                // animator.
                default: {
                        Transform find = ELSANIA_Prefab.FindDeepChild(animator.gameObject.transform, attachBone.ToString());
                        if (find != null) {
                            thisBone = find;
                        } else{
                            thisBone = animator.transform;
                        }

                        break;
                    }
            }

            // Only the position at entry is passed; the bone transform itself is not.
            var flyoffObj = new FlyOff.FlyOffObject() {
                text = (EVVONEX.Core.Localization.LocalizedString)message,
                distanceToFly = distanceY,
                sizeOfFlyOff = textSize,
                color = textColor, 
                type = FlyOff.FlyOffType.textonly,
                worldLocation = thisBone.position,
                worldObject = null,
                DontDestroyWithParent = true,
                overlayItem = false,
                fontType = font
            };

            // The fly-off is pushed under the GameObject of the top BattleOverlay dialog.
            UIManager.FlyOffInstance.PushFlyOff(UIManager.Instance.GetTopDialog<BattleOverlay>().gameObject, flyoffObj);
        }
    }
}
