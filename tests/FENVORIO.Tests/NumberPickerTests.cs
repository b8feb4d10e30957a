/*
 * Builds Number_Picker directly, with no AppSession, and drives its slider, stepper, mode button
 * and Save/Cancel buttons. The stepper holds the value itself, and a range starting at 0 never
 * switches to the logarithmic scale. Finished and GetValue give the result after Save or Cancel.
 */
namespace FENVORIO.Tests;

public class NumberPickerTests
{
    static (Number_Picker picker, Slider slider, Stepper stepper, Button mode) Open(int value, int min, int max)
    {
        var picker = new Number_Picker(value, min, max, "Hodnota");
        return (picker, picker.FindByName<Slider>("PickerSlider"), picker.FindByName<Stepper>("PickerStepper"), picker.FindByName<Button>("ButtonLinLogMode"));
    }

    [Fact]
    public void WideRangeStartsLogarithmicAndSwitchesToLinear()
    {
        var (picker, slider, _, mode) = Open(50, 1, 10000);
        Assert.Equal("LOGARITMICKÁ", mode.Text);
        // The expected positions fit a slider of 0..10000 across the range. Logarithmic:
        // log(50)/log(10000)×10000 ≈ 4247. Linear: (50-1)/(10000-1)×10000 ≈ 49.
        Assert.Equal(4247, slider.Value);

        mode.Tap();
        Assert.Equal("LINEARNÍ", mode.Text);
        Assert.Equal(49, slider.Value);

        mode.Tap();
        Assert.Equal("LOGARITMICKÁ", mode.Text);
        Assert.Equal("050", picker.FindByName<Label>("PickerValueLabel").Text);
    }

    [Fact]
    public void RangeAboveStepperDefaultMaximumOpens()
    {
        var (picker, _, stepper, _) = Open(1000, 500, 5000);
        // The stepper takes the picker's range and value even though 5000 is above Stepper's
        // default Maximum of 100.
        Assert.Equal((500d, 5000d, 1000d), (stepper.Minimum, stepper.Maximum, stepper.Value));
        Assert.Equal("1000", picker.FindByName<Label>("PickerValueLabel").Text);
    }

    [Fact]
    public void RangeFromZeroStaysLinear()
    {
        var (_, _, _, mode) = Open(5, 0, 100);
        Assert.Equal("LINEARNÍ", mode.Text);
        mode.Tap();
        Assert.Equal("LINEARNÍ", mode.Text);
    }

    [Fact]
    public void SliderMovesStepperAndBackThenSaveReturnsStepperValue()
    {
        var (picker, slider, stepper, _) = Open(5, 0, 100);

        slider.Value = 2500;
        // On 0..100 a slider value of 2500 maps to 25, and 75 maps back to 7500.
        Assert.Equal(25, stepper.Value);
        Assert.Equal("025", picker.FindByName<Label>("PickerValueLabel").Text);

        stepper.Value = 75;
        Assert.Equal(7500, slider.Value);

        picker.FindByName<Button>("butSave").Tap();
        Assert.True(picker.Finished());
        Assert.Equal(75, picker.GetValue());
    }

    [Fact]
    public void CancelReturnsInitialValue()
    {
        var (picker, _, stepper, _) = Open(5, 0, 100);
        stepper.Value = 60;
        picker.FindByName<Button>("butCancel").Tap();
        Assert.True(picker.Finished());
        // Cancel returns the value the picker opened with and ignores the stepper's 60.
        Assert.Equal(5, picker.GetValue());
    }
}
