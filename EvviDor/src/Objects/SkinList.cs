using System.Collections.Generic;

namespace symenia.Mobile.EvviDor.Objects
{
    /// <summary>
    /// The player skins a skin manager offers.
    /// </summary>
    public class SkinList : List<ISkin>
    {
    }
}
