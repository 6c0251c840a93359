using System;


namespace QuameRio
{
    /// <summary>
    /// GiveItem has an empty body, so calling it changes nothing.
    /// </summary>
    class Action
    {   
        //give item to npc
        public void GiveItem(Hero hero, Item item, NPC character)
        {
        }
    }
}
