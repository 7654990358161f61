/*
 * Ten filter slots, Filter1 through Filter10, with implicit values 0 through 9.
 */
namespace QuaraTix.Models.AudioSettings

{
    public enum ParametricEQFilter

    {

        Filter1,



        Filter2,



        Filter3,



        Filter4,



        Filter5,



        Filter6,



        Filter7,



        Filter8,



        Filter9,



        Filter10,

    }

}
