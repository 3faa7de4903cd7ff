/*
 * Plain data holders: a tile position, a fish target position with a jam flag, a pooled GameObject
 * with a used flag, and a key with a joint value.
 */
using UnityEngine;

namespace SODA
{
    public class TILEPOINT
    {
        public Vector3 pos;
    }

    public class FISHTARGETINFO
    {
        public Vector3 pos;
        public bool bJamFish = false;
    }

    public class CACHETILE
    {
        public bool bUsed = false;
        public GameObject go = null;

        public void destroy()
        {
            GameObject.DestroyObject(go);
        }
    }

    public class JOINTINFO
    {
        public int nKey = -1;
        public int nJointValue;
    }
    
}
