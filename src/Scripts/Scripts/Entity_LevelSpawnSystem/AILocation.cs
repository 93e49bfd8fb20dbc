/*
 * A scene marker whose location type and linked wait-area marker are set in the inspector. It
 * offers its position, optionally with horizontal jitter, and can look up a CombatEntity among its
 * parents.
 */
using UnityEngine;

namespace VALLARIA
{
   public class AILocation : MonoBehaviour
   {
      [SerializeField]
      private AILocationType mLocationType;

      [SerializeField]
      private AILocation mLocation_WaitArea;

      public enum AILocationType
        {
           AttackArea_Left = 0,
           AttackArea_Right = 1,
           WaitArea_Left = 2,
           WaitArea_Right = 3
        }
      /// <summary>
      /// Adds uniform x jitter in [-max, max] only when the x max is above 0. For example, a max of
      /// 1.5 shifts x by up to 1.5 either way, and y and z stay at the transform's position.
      /// </summary>
      public Vector3 GetPosition(float nRandomOffsetMax_X = 0, float nRandomOffsetMax_Z = (0))
      {
         Vector3 vResult = transform.position;

         if (nRandomOffsetMax_X > 0)
         {
            float nRandomNum = Random.Range(-nRandomOffsetMax_X, nRandomOffsetMax_X);
            vResult.x += nRandomNum;

         }

         return vResult;
      }

      public AILocationType GetAILocationType()
        {
         return mLocationType;
        }

      public AILocation GetWaitArea()
      {
         return mLocation_WaitArea;
      }

      /// <summary>
      /// Searches this object and its parents on every call, returning null if none has a
      /// CombatEntity.
      /// </summary>
      public CombatEntity GetCombatEntity()
      {
         CombatEntity tempEntity = this.GetComponentInParent<CombatEntity>();
         return tempEntity;
      }
   }
}
