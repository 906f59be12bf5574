// Stand-in for Vectrosity (line drawing): a line made of points. Nothing is drawn here.
namespace Vectrosity
{
	public class VectorLine
	{
	}
}
