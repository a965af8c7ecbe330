using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Controls
{
    public class SideFilter : FilterBase
    {
        private TestSide _side;

        public TestSide Side
        {
            get { return _side; }
            set
            {
                _side = value; 
                AppliedFilterString = GenerateSideString();
                OnPropertyChanged("Side");
            }
        }

        public SideFilter()
        {
            FilterType = FilterTypes.Side;
            // Set through the property so the filter string is built from the start.
            Side = TestSide.Both;
        }

        private string GenerateSideString()
        {
            return string.Format("{0}: {1}", Translation.TranslateString("Side"),Translation.TranslateString(_side.ToString()));
        }
    }
}
