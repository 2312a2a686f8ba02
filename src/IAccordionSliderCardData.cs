public interface IAccordionSliderCardData
{
	string Title { get; }
}
