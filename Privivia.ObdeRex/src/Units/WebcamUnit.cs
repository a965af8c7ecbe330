/*
 * Serializable type with no state, built only by its parameterless constructor.
 */
namespace Privivia.ObdeRex.Units
{
    using System;

    [Serializable]
    public class WebcamUnit
    {
        public WebcamUnit() { }
    }
}
