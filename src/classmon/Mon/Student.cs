/*
 * Holds a student's name in a plain class with an empty constructor.
 */
using FenneRo;
using classmon.Mon;



namespace classmon.Mon
{
    public class Student
    {
        public string name;

        public Student()
        { 
        }


        
    }

}
