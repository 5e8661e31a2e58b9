MODULE user
	RECORD part
		string id;
		num weight;
	ENDRECORD
	VAR num speed := 100;
	VAR num count := 0;
	PERS bool ready := FALSE;
	CONST string label := "cell 1";
	VAR pos offset := [10,20,30];
	VAR robtarget start := [[500,0,600],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
	VAR num heights{3} := [1.5,2.5,3.5];
	VAR part current := ["A1",2.5];

	PROC main()
		count := count + 1;
		ready := TRUE;
	ENDPROC
ENDMODULE
