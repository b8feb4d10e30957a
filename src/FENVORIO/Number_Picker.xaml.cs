/*
 * Number picker page that keeps a stepper and a 0–10000 slider in sync and hands a chosen integer
 * back to its caller. The stepper holds the real value, and the slider maps onto it either
 * linearly or on a log10 scale, chosen at construction and toggled by a button. Each write made by
 * code is wrapped in a by-code flag, so the other control's ValueChanged does not bounce back. The
 * caller polls Finished, then reads GetValue.
 */
namespace FENVORIO;

public partial class Number_Picker : ContentPage
{

    //Soubor pro vstupní a výstupní parametry  

    int mInitPickerValue;
    /// <summary>
    /// Starts as the initial value, so an unfinished or cancelled picker returns it unchanged.
    /// </summary>
    int mReturnPickerValue;
    bool mFinished;
    bool sliderModeIsLin = true;
    /// <summary>
    /// True only when both bounds are positive, since log10 of zero or a negative number is not
    /// finite.
    /// </summary>
    bool canUseLog = true;

    int SliderMin = 0;
    int SliderMax = 10000;
    
    int StepperMin;
    int StepperMax;
    
    Double mLogMin;
    Double mLogMax;
    
    /// <summary>
    /// Set while code writes a control, so its ValueChanged handler skips the reverse update and no
    /// loop forms.
    /// </summary>
    bool mSliderChangedByCode = false;
    bool mStepperChangedByCode = false;

    string SliderLinearLabel = "LINEARNÍ";
    string SliderLagaritmicLabel = "LOGARITMICKÁ";
    
    public Number_Picker(int pickerValue, int pickerMin, int pickerMax, string pickerHeadLine)
    {
        InitializeComponent();
        mInitPickerValue = pickerValue;
        mReturnPickerValue = pickerValue;

        mFinished = false;
        
        StepperMin = pickerMin;
        StepperMax = pickerMax;
        mLogMin = Math.Log10(StepperMin);
        mLogMax = Math.Log10(StepperMax);

        PickerHeadLineLabel.Text = pickerHeadLine;


        canUseLog = (StepperMin > 0) && (StepperMax > 0);
        if (canUseLog)
        {
            // Log scale is the default only when the range spans more than two decades: 1..1000
            // gives 3, so log; 10..500 gives about 1.7, so linear.
            sliderModeIsLin = ((mLogMax - mLogMin) > 2) ? false : true;
        }else{
            sliderModeIsLin = true;
        }
        ButtonLinLogMode.Text = (sliderModeIsLin) ? SliderLinearLabel : SliderLagaritmicLabel;




        

        // Raises Maximum first when the new minimum would not fit below the current one, so
        // setting Minimum stays valid.
        if (StepperMin >= PickerStepper.Maximum) PickerStepper.Maximum = StepperMax;
        PickerStepper.Minimum  = StepperMin;
        PickerStepper.Maximum  = StepperMax;
        PickerSlider.Minimum = SliderMin;
        PickerSlider.Maximum = SliderMax;

        
        PickerStepper.Increment = 1;
        
        mStepperChangedByCode = true;
        PickerStepper.Value = mInitPickerValue;
        mStepperChangedByCode = false;

        updateSlider();
        
        lowValue.Text = StepperMin.ToString();
        highValue.Text = StepperMax.ToString();
    }

    /// <summary>
    /// For range 1..10000, linStep is 4/10000 = 0.0004, and value 100 maps to log 2 / 0.0004 =
    /// 5000. The value must be positive.
    /// </summary>
    int LogToLin(Double logValue)
    {
        Double linStep = (mLogMax-mLogMin)/(SliderMax-SliderMin);
        return (int)((Math.Log10(logValue) - mLogMin) / linStep) + SliderMin;

    }

    /// <summary>
    /// Inverse of LogToLin: position 5000 on the same range gives 10^(0.0004*5000) = 10^2, about
    /// 100, truncated to int.
    /// </summary>
    int LinToLog(double intValue)
    {
        Double linStep = (mLogMax-mLogMin)/(SliderMax-SliderMin);

        return (int)(Math.Pow(10, mLogMin + linStep*(intValue - SliderMin)));
    }

    /// <summary>
    /// For range 0..100, the step is 0.01, so value 50 lands at position 5000. The result is
    /// truncated and traced to the console.
    /// </summary>
    int StepperToSlider(double StepperValue)
    {
        double mSliderMaxIntStep = (double)(StepperMax - StepperMin) / (double)(SliderMax - SliderMin);
        int ret = (int)((StepperValue  - StepperMin) / mSliderMaxIntStep) + SliderMin;
        System.Console.WriteLine("Stepper To Slider");
        System.Console.WriteLine("=================");
        System.Console.WriteLine("Input: {0} Output {1}", StepperValue, ret);
        return ret;

    }

    /// <summary>
    /// Inverse mapping: position 5000 on range 0..100 gives 0 + 0.01*5000 = 50.
    /// </summary>
    int SliderToStepper(double SliderValue)
    {
        double mSliderMaxIntStep = (double)(StepperMax - StepperMin) / (double)(SliderMax - SliderMin);
        int ret = (int)(StepperMin + mSliderMaxIntStep*(SliderValue - SliderMin));
        System.Console.WriteLine("Slider To Stepper");
        System.Console.WriteLine("=================");
        System.Console.WriteLine("Input: {0} Output {1}", SliderValue, ret);
        return ret;
    }
    

    public bool Finished()
    {
        return mFinished;
    }

    public int GetValue()
    {
        return mReturnPickerValue;
    }

    void butSave_Pressed(System.Object sender, System.EventArgs e)
    {
        mReturnPickerValue = Convert.ToInt32(PickerStepper.Value);
        mFinished = true;
    }



    void butCancel_Pressed(System.Object sender, System.EventArgs e)
    {
        // Discards any change and restores the value the picker opened with.
        mReturnPickerValue = mInitPickerValue;
        mFinished = true;
    }

    void ButtonLinLogMode_Pressed(System.Object sender, System.EventArgs e)
    {
        // Without canUseLog this always lands on linear.
        sliderModeIsLin = (sliderModeIsLin && canUseLog) ? false: true;
        ButtonLinLogMode.Text = (sliderModeIsLin) ? SliderLinearLabel : SliderLagaritmicLabel ;
        updateSlider();
    }

    void updateSlider()
    {
        // Pads to at least three digits, so 7 shows as 007.
        PickerValueLabel.Text = String.Format("{0:000}", PickerStepper.Value);
        mSliderChangedByCode = true;
        if (sliderModeIsLin) 
        {
            PickerSlider.Value = StepperToSlider(PickerStepper.Value);            
        }
        else
        {
            PickerSlider.Value = LogToLin(PickerStepper.Value);            
        }
        mSliderChangedByCode = false;

    }
    /// <summary>
    /// The flag stops the stepper's ValueChanged from calling updateSlider and snapping the slider
    /// back to a truncated position. The label is refreshed afterwards from the converted value.
    /// </summary>
    void updateStepper()
    {
        mStepperChangedByCode = true;
        if (sliderModeIsLin) 
        {
            PickerStepper.Value = SliderToStepper(PickerSlider.Value);            
        }
        else
        {
            PickerStepper.Value = LinToLog(PickerSlider.Value);            
        }
        mStepperChangedByCode = false;
        PickerValueLabel.Text = String.Format("{0:000}", PickerStepper.Value);
   
    }

    private void PickerSlider_Focused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        DisplayAlert("SLIDER", "Focused", "OK");

    }

    private void PickerSlider_Unfocused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        DisplayAlert("SLIDER", "UnFocused", "OK");

    }

    private void PickerSlider_ValueChanged(System.Object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    {
        if (!mSliderChangedByCode) updateStepper();
    }

    private void PickerStepper_ValueChanged(System.Object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    {
        
        if (!mStepperChangedByCode) updateSlider();

    }

    private void PickerStepper_Focused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        DisplayAlert("STEPPER", "Focused", "OK");

    }

    private void PickerStepper_Unfocused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        DisplayAlert("STEPPER", "UnFocused", "OK");

    }

    private void Frame_Focused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        DisplayAlert("FRAME", "Focused", "OK");

    }
}
