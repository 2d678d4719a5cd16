using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// The label canvas. Its child PictureBoxes are the label's elements.
    /// </summary>
    class MyPicture : PictureBox
    {
    }
}
