using UnityEngine;
using quaveLia;
using RalleLio;



    public class VFXPrePool : MonoBehaviour
    {
        [System.Serializable]
        public class WhatToPrePool
        {
            public int nAmountToPrePool = 0;
            public GameObject m_prefabVFX = null;
        }
        public WhatToPrePool[] _AllPrePool;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
