/*
 * Builds the person header shown at the top of a report. The constructor fills the name, gender
 * and birth date from an IPerson and hides each of the eight optional panels. AddInfo later fills
 * one optional field and makes its panel visible, so the header shows only the details a given
 * report supplies. ViewContents is the single place that maps a HeaderContents value to its panel
 * and turns a bool into a Visibility.
 */
using System.CodeDom.Compiler;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Interfaces.Person;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    ///     Interaction logic for Header.xaml
    /// </summary>
    public partial class Header
    {
        public Header(IPerson person)
        {
            // InitializeComponent must run first, because it creates the named elements such as
            // _personName that the following lines write to.
            InitializeComponent();
            Person = person;

            // These three text fields are set only here, from the constructor argument, so
            // assigning Person afterwards leaves the displayed text unchanged. The birth date uses
            // ToShortDateString, so its format follows the current culture.
            _personName.Text = $"{person.FirstName} {person.LastName}";
            _gender.Text = person.Gender.ToString();
            _birthDate.Text = person.BirthDate.ToShortDateString();

            // Every optional panel starts hidden, and AddInfo shows a panel only when a value is
            // supplied for it.
            ViewContents(HeaderContents.TestDate, false);
            ViewContents(HeaderContents.TestTime, false);
            ViewContents(HeaderContents.Diagnosis, false);
            ViewContents(HeaderContents.TestLeader, false);
            ViewContents(HeaderContents.TestSide, false);
            ViewContents(HeaderContents.TestCondition, false);
            ViewContents(HeaderContents.TestDuration, false);
            ViewContents(HeaderContents.Comments, false);
        }

        public IPerson Person { get; set; }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public string SubTitle
        {
            get { return _subTitle.Text; }
            set { _subTitle.Text = value; }
        }

        /// <summary>
        /// Sets the Visibility of the panel matching content by passing view through
        /// VisibilityToBooleanConverter.ConvertBack and casting the result to Visibility, so the
        /// mapping from bool to visibility comes from that converter. A value outside the eight
        /// listed cases matches no case and changes nothing.
        /// </summary>
        private void ViewContents(HeaderContents content, bool view)
        {
            VisibilityToBooleanConverter c = new VisibilityToBooleanConverter();

            switch (content)
            {
                case HeaderContents.TestDate:
                    TestDatePanel.Visibility = (Visibility) c.ConvertBack(view, null, null, null);
                    break;
                case HeaderContents.TestTime:
                    TestTimePanel.Visibility = (Visibility)c.ConvertBack(view, null, null, null);
                    break;
                case HeaderContents.TestSide:
                    TestSidePanel.Visibility = (Visibility)c.ConvertBack(view, null, null, null);
                    break;
                case HeaderContents.Diagnosis:
                    DiagnosisPanel.Visibility = (Visibility)c.ConvertBack(view, null, null, null);
                    break;
                case HeaderContents.TestLeader:
                    TestLeaderPanel.Visibility = (Visibility)c.ConvertBack(view, null, null, null);
                    break;
                case HeaderContents.TestCondition:
                    TestConditionPanel.Visibility = (Visibility)c.ConvertBack(view, null, null, null);
                    break;
                case HeaderContents.TestDuration:
                    TestDurationPanel.Visibility = (Visibility)c.ConvertBack(view, null, null, null);
                    break;
                case HeaderContents.Comments:
                    CommentsPanel.Visibility = (Visibility)c.ConvertBack(view, null, null, null);
                    break;

            }
        }

        /// <summary>
        /// Writes info into the text element for content and then shows its panel. Calling it again
        /// for the same content replaces the earlier text, and there is no public way to hide a
        /// panel once it is shown. An empty info string still makes the panel visible.
        /// </summary>
        public void AddInfo(HeaderContents content, string info)
        {
            switch (content)
            {
                case HeaderContents.TestDate:
                    _testDate.Text = info;
                    ViewContents(HeaderContents.TestDate, true);
                    break;
                case HeaderContents.TestTime:
                    _testTime.Text = info;
                    ViewContents(HeaderContents.TestTime, true);
                    break;
                case HeaderContents.TestSide:
                    _testSide.Text = info;
                    ViewContents(HeaderContents.TestSide, true);
                    break;
                case HeaderContents.Diagnosis:
                    _diagnosis.Text = info;
                    ViewContents(HeaderContents.Diagnosis, true);
                    break;
                case HeaderContents.TestLeader:
                    _testLeader.Text = info;
                    ViewContents(HeaderContents.TestLeader, true);
                    break;
                case HeaderContents.TestCondition:
                    _testCondition.Text = info;
                    ViewContents(HeaderContents.TestCondition, true);
                    break;
                case HeaderContents.TestDuration:
                    _testDuration.Text = info;
                    ViewContents(HeaderContents.TestDuration, true);
                    break;
                case HeaderContents.Comments:
                    _comments.Text = info;
                    ViewContents(HeaderContents.Comments, true);
                    break;
            }
        }

        /// <summary>
        /// Names the eight optional header fields, each with its own text element and panel. A new
        /// value must be added to both switches above, or setting it will have no effect.
        /// </summary>
        public enum HeaderContents
        {
            TestDate,
            TestTime,
            TestSide,
            Diagnosis,
            TestLeader,
            TestCondition,
            TestDuration,
            Comments
        }
    }
}
