/* fn_StringListToBigIntTable('1,2,3'): the comma-separated numbers as rows of BIGINT (PostgresFileGroup joins Mail to it). */
CREATE FUNCTION fn_StringListToBigIntTable(list TEXT) RETURNS SETOF BIGINT AS $$
  SELECT CAST(item AS BIGINT) FROM unnest(string_to_array(list, ',')) AS item;
$$ LANGUAGE sql IMMUTABLE;
