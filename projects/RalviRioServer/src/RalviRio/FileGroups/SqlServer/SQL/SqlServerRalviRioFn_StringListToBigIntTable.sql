/* fn_StringListToBigIntTable('1,2,3'): the comma-separated numbers as rows of a table with the BIGINT column Value
   (SqlServerFileGroup joins Mail to it); its own batch, as CREATE FUNCTION must be. */
CREATE FUNCTION fn_StringListToBigIntTable(@list VARCHAR(MAX))
RETURNS @result TABLE (Value BIGINT NOT NULL)
AS
BEGIN
  DECLARE @position INT = 1, @comma INT;
  WHILE @position <= LEN(@list)
  BEGIN
    SET @comma = CHARINDEX(',', @list, @position);
    IF @comma = 0 SET @comma = LEN(@list) + 1;
    INSERT INTO @result (Value) VALUES (CAST(SUBSTRING(@list, @position, @comma - @position) AS BIGINT));
    SET @position = @comma + 1;
  END
  RETURN;
END
