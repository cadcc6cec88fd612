/*
 * Extends the base task result with a Canvas status code, which ToString appends after the base
 * fields.
 */
namespace Crestron.Zalbera.Common.Impl.Canvas
{
	using Crestron.Zalbera.Common.Interfaces.Canvas;

	public class CanvasTaskResult : TaskResult
	{
		public ZalbeRaCanvasStatusCode CanvasStatusCode { get; set; }

		public override string ToString()
		{
			return base.ToString() + ", " + $"{nameof(CanvasStatusCode)}: {this.CanvasStatusCode}";
		}
	}
}
