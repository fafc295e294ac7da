/*
 * Declares Class1, an empty class with no members or behaviour.
 */
using System.Web;

namespace CargoExchangeEway.Models
{
    public class Class1
    {
    }
}
