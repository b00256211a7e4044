// Stand-in for the mshtml COM interop assembly, which wraps Internet Explorer's renderer and which
// no registry serves. It holds only the members that TorlatixRadikoWindow uses to trim the player
// page. No browser document implements these interfaces, so `Document as mshtml.HTMLDocument` is
// null and the page is left untrimmed through the window's own catch.
namespace mshtml
{
  public interface HTMLDocument
  {
    IHTMLElement getElementById(string v);
    IHTMLElement body { get; }
  }

  public interface IHTMLElement
  {
    IHTMLStyle style { get; }
  }

  public interface IHTMLStyle
  {
    string display { get; set; }
    object height { get; set; }
    string backgroundImage { get; set; }
  }
}
