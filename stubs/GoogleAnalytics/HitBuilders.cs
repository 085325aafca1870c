// Stands in for the Google Analytics plugin's hit builders (AppView, Event, Timing).

/// <summary>
/// A screen view hit. Each setter returns the builder, for chaining.
/// </summary>
public class AppViewHitBuilder
{
	private string screenName;

	public AppViewHitBuilder SetScreenName(string screenName)
	{
		this.screenName = screenName;
		return this;
	}

	/// <summary>
	/// Unlike the plugin's builders, which expose each field through a getter such as
	/// GetScreenName, this stub keeps its fields private and shows them only through ToString,
	/// which GoogleAnalyticsV3 prints.
	/// </summary>
	public override string ToString()
	{
		return "screenview: " + screenName;
	}
}

public class EventHitBuilder
{
	private string eventCategory;
	private string eventAction;
	private string eventLabel;
	private long eventValue;

	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		this.eventCategory = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		this.eventAction = eventAction;
		return this;
	}

	public EventHitBuilder SetEventLabel(string eventLabel)
	{
		this.eventLabel = eventLabel;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		this.eventValue = eventValue;
		return this;
	}

	public override string ToString()
	{
		return "event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + eventValue;
	}
}

public class TimingHitBuilder
{
	private string timingCategory;
	private string timingName;
	private string timingLabel;
	private long timingInterval;

	public TimingHitBuilder SetTimingCategory(string timingCategory)
	{
		this.timingCategory = timingCategory;
		return this;
	}

	public TimingHitBuilder SetTimingName(string timingName)
	{
		this.timingName = timingName;
		return this;
	}

	public TimingHitBuilder SetTimingInterval(long timingInterval)
	{
		this.timingInterval = timingInterval;
		return this;
	}

	public TimingHitBuilder SetTimingLabel(string timingLabel)
	{
		this.timingLabel = timingLabel;
		return this;
	}

	public override string ToString()
	{
		return "timing: " + timingCategory + " / " + timingName + " / " + timingLabel + " / " + timingInterval + " ms";
	}
}
