namespace NorveNex.Models.Validation
{
    public enum ValidationType
	{ 
		Password = 1,
		Username,
		Email,
		Phone,
		SecurityQuestion,
		SecurityQuestion_Answer //Validation here is a logical subset SecurityQuestion_One OR SecurityQuestion_Two or SecurityQuestion_Three
	}
}
