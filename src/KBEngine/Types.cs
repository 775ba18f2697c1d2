/*
 * Plain data holders for rank rows and boss hp, with list wrappers whose values start empty;
 * Avatar keeps a BOSSDATA_LIST, and SC_sendRankList passes a RANKDATA_LIST.
 */
using System;
using System.Collections.Generic;

namespace KBEngine
{
    public class RANKDATA
    {
        public UInt16 idx;
        public string name;
        public Byte damagerate;
        public UInt64 damage;
        public UInt32 die;
    }

    public class RANKDATA_LIST
    {
        public List<RANKDATA> values = new List<RANKDATA>();
    }

    public class BOSSDATA
    {
        public UInt64 hp;
        public UInt64 fullhp;
    }

    public class BOSSDATA_LIST
    {
        public List<BOSSDATA> values = new List<BOSSDATA>();
    }
}
