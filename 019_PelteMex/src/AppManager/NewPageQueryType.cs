/*
 * Selects how QueryNewPage offers a new page: a blank default, standard pages, or templates.
 */
namespace PelteMex.AppManager
{
    public enum NewPageQueryType
    {
        DefaultBlankPage,
        StandardPageSelect,
        TemplatePageSelect
    }
}
