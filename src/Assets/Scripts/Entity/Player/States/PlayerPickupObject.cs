/*
 * Plays the pickup animation chosen by the object's weight, keeping the player immune to hits and
 * input locked until it finishes. It then switches to carrying the object.
 */
namespace VALLARIA
{
    public class PlayerPickupObject : PlayerStates
    {
        protected override string EnterAnim
        {
            get
            {
                // Example: a heavy object gives ClassName + "HeavyObjectPickup", and any other
                // object gives ClassName + "LightObjectPickup".
                return Player.ClassName + (Player.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectPickup";
            }
        }

        protected override string EnterAnim_Weapon
        {
            get
            {
                return "Pickup";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Player._CanNotGetHit = true;
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (!Player.IsAnimFinished())
            {
                return;
            }

            ChangeState<PlayerObjectCarryIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();
            Player._CanNotGetHit = false;
        }
    }
}
