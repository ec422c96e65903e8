/*
 * The HTTP verbs used for requests.
 */
namespace Zalraria.Models {

    public enum RequestMethod {
        GET,
        POST,
        PUT
    }

}
