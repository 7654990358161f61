/*
 * Chooses Render or Capture, with implicit values 0 and 1.
 */
namespace QuaraTix.Models.AudioSettings

{
    public enum ParametricEQEffect

    {

        Render,



        Capture,

    }

}
