/*
 * Enum values for horizontal caption alignment and vertical line alignment, each numbered 0 to 2.
 */
namespace _zalbeRio
{
    public enum CaptionOrizontalAlign
	{		
		Left = 0, Center = 1, Right = 2
    }

      public enum LineVerticalAlign
    {        
        Top=0, Middle=1, Bottom =2
    }

}
