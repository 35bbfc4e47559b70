/*
 * Reuses Page unchanged under a model name, adding no members.
 */
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    public class PageModel : Page
    {
    }
}
