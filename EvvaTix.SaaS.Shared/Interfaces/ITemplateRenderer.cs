/*
 * Renders a template string against any model object synchronously, returning a string.
 */
namespace EvvaTix.SaaS.Shared.Interfaces;

public interface ITemplateRenderer
{
    string Render(string template, object model);
}
