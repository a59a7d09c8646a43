using GfxUI.Display;

namespace GfxUI.CustomControls
{
    public delegate void ValueChangedDelegate(double value);

    /// <summary>Title, range, step and value of a GfxSliderControl; the callback hears every value change.</summary>
    public class GfxSliderControlViewModel : BaseViewModel
    {
        private readonly ValueChangedDelegate valueChanged;
        private double value;
        private double sliderMinimum;
        private double sliderMaximum;
        private float tickFrequency;

        public GfxSliderControlViewModel(string title, double minimum, double maximum, double value, ValueChangedDelegate callback, float tickFrequency)
        {
            Title = title;
            sliderMinimum = minimum;
            sliderMaximum = maximum;
            this.value = value;
            this.tickFrequency = tickFrequency;
            valueChanged = callback;
        }

        public string Title { get; private set; }

        public double Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    NotifyPropertyChanged("Value");
                    if (valueChanged != null)
                    {
                        valueChanged(value);
                    }
                }
            }
        }

        public double SliderMinimum
        {
            get { return sliderMinimum; }
            set { sliderMinimum = value; NotifyPropertyChanged("SliderMinimum"); }
        }

        public double SliderMaximum
        {
            get { return sliderMaximum; }
            set { sliderMaximum = value; NotifyPropertyChanged("SliderMaximum"); }
        }

        public float TickFrequency
        {
            get { return tickFrequency; }
            set { tickFrequency = value; NotifyPropertyChanged("TickFrequency"); }
        }
    }
}
