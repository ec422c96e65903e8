/*
 * Camera choices: rear or front.
 */
namespace Zalraria {

    public enum CameraOptions {

        Rear,
        Front

    }

}
